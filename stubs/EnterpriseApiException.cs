// Stand-in for the maker's AI.Enterprise.Contracts assembly, which this project does not hold.
using System;
using System.Net;

namespace AI.Enterprise.Contracts.ApiException
{
    public class EnterpriseApiException : Exception
    {
        public EnterpriseApiException(string message, HttpStatusCode statusCode, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
