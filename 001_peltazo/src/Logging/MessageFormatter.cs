namespace Peltazo.Logging
{
	using System.Text;
	
	//  메세지 포맷터
	internal class MessageFormatter {
		
		// 포맷 설정 (ex: {0} {1} ...)
		private const char BEG = '{';
		private const char END = '}';
		
		// 이스케이프 문자
		private const char ESC = '\\';

		// 포맷 전환
		public static string Format(string fmt, object arg) {
			return Format(fmt, new object[] { arg });
		}
		
		// 포맷 전환
		public static string Format(string fmt, object arg1, object arg2) {
			return Format(fmt, new object[] { arg1, arg2 });
		}
		
		// 전환 로직
		public static string Format(string fmt, params object[] args) {
			// 포맷이 설정이 아닐때
			if (fmt == null)
				return "";

			// 포맷 유무 체크
			if (args == null)
				return fmt;
			
			// 포맷 수가 0개
			int len = args.Length;
			if (len == 0)
				return fmt;
			
			// 포맷 문자열의 캐릭터 길이
			int end = fmt.Length;
			
			int k = 0;
			StringBuilder buf = new StringBuilder(end + 50);
			
			// 포맷을 처리
			for (int i = 0; k < end && i < len; k++) {
				char c = fmt[k];
				// 이스케이프 문자가 입력될 경우
				if (c == ESC) {
					if (k < end-1) {
						char cc = fmt[k+1];
						// 포맷에 두개 이상의 이스케이프 문자가 들어갈 경우
						if (cc == ESC || cc == BEG) {
							buf.Append(cc);
							k++;
							continue;
						}
					}
					buf.Append(c);
				}
				else if (c == BEG) {
					if (k < end-1 && fmt[k+1] == END) {
						buf.Append(args[i++]);
						k++;
					}
					else
						break;
				}
				else
					buf.Append(c);
			}
			
			// Any text left over after the arguments run out is copied unchanged, including any
			// "{}".
			if (k < end)
				buf.Append(fmt, k, end-k);
			return buf.ToString();
		}
	}
}
