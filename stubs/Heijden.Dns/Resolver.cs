// Replacement for the Heijden.DNS resolver, which is not served: the members the plug-in calls,
// handing the query on to the DnsClient package.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DnsClient;
using Heijden.DNS;

namespace Heijden.DNS
{
    public enum QType
    {
        SRV = 33
    }

    public enum QClass
    {
        IN = 1
    }

    public class RecordSRV
    {
        public ushort PRIORITY { get; init; }
        public ushort WEIGHT { get; init; }
        public ushort PORT { get; init; }
        public string TARGET { get; init; }
    }

    /// <summary>
    /// Error is null for an answer; a failed or unanswered query sets it and leaves no records.
    /// </summary>
    public class Response
    {
        public string Error { get; init; }
        public RecordSRV[] RecordsSRV { get; init; } = Array.Empty<RecordSRV>();
    }
}

namespace Heijden.Dns.Portable
{
    public class Resolver
    {
        private readonly LookupClient _client;

        /// <summary>
        /// Asks the name servers the system is set up with.
        /// </summary>
        public Resolver()
        {
            _client = new LookupClient();
        }

        public Resolver(string server, int port)
        {
            _client = new LookupClient(IPAddress.Parse(server), port);
        }

        /// <summary>
        /// Targets are given without the root's trailing dot, as host names are written elsewhere.
        /// </summary>
        public async Task<Response> Query(string name, QType type, QClass queryClass)
        {
            try
            {
                var answer = await _client.QueryAsync(name, (QueryType)type, (QueryClass)queryClass);
                if (answer.HasError)
                {
                    return new Response { Error = answer.ErrorMessage };
                }
                return new Response
                {
                    RecordsSRV = answer.Answers.SrvRecords().Select(r => new RecordSRV
                    {
                        PRIORITY = r.Priority,
                        WEIGHT = r.Weight,
                        PORT = r.Port,
                        TARGET = r.Target.Value.TrimEnd('.')
                    }).ToArray()
                };
            }
            catch (Exception e)
            {
                return new Response { Error = e.Message };
            }
        }
    }
}
