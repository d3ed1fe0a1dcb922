/*
 * Carries a bearer token and base address; both fields start null.
 */
using System;

namespace OBRIVIA
{
    public class RequestTicketInfo
    {
        public String BearerToken;
        public String BaseAddress;

        public RequestTicketInfo()
        {
        }
    }
}
