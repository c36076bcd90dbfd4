namespace peltazo.service.net
{
    /// <summary>
    /// length describes data and must be kept in step with it.
    /// </summary>
    public struct BODY
    {
        public int length;
        public string data;
    }

    public struct HEADER
    {
        public string type; // message type [request, response, info]
        public string command; // actual command [execute, cleanup, logoff]
        public string subcommand; // subcommand for command, i.e. command=manage, subcommand=[start,stop]
        public string tran_id; // transaction id of request to map response
        /// <summary>
        /// Expected number of body blocks following this header.
        /// </summary>
        public int block_count;
    }

    /// <summary>
    /// One header plus its body blocks; block_count should match body.Length.
    /// </summary>
    public struct MESSAGE
    {
        public HEADER header;
        public BODY[] body;
    }
}
