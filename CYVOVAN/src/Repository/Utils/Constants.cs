using System;

namespace Repository.Utils
{
    public static class Constants
    {
        public static class ConsultationBatchTypes
        {
            /// <summary>
            /// Id of the group-session batch type; the server's ConsultationBatchType rows must use it.
            /// </summary>
            public static readonly Guid GroupSession = new Guid("3fd811fc-d699-4ca4-83ac-fe250826fa8d");
        }
    }
}
