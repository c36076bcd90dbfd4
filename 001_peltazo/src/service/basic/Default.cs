/*
 * Default answers any request that matched no other job by replacing the message with an
 * UNKNOWN_CODE error reply.
 */
namespace peltazo.service.basic
{
	public sealed class Default : Job
	{
		private peltazo.service.net.MESSAGE msg;

		public Default(peltazo.service.net.MESSAGE msg)
		{
			this.msg = msg;
		}

		public override void Run()
		{
			// アンマッチ
			msg = this.Error(msg.header, this.UNKNOWN_CODE, this.UNKNOWN_MSG);
		}

		public override peltazo.service.net.MESSAGE Result()
		{
			return msg;
		}
	}
}
