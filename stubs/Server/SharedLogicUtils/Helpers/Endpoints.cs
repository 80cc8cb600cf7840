// Stand-in for the shared logic library: telemetry delivery endpoints (nothing leaves the machine: the pipeline one logs).
using System;

namespace SharedLogicUtils.Helpers.Settings
{
    public interface IEndpoint
    {
        void Send(string payload);
    }

    public class Endpoint_Void : IEndpoint
    {
        public void Send(string payload)
        {
        }
    }

    public class Endpoint_ProdPipeline : IEndpoint
    {
        public readonly string prefix;
        public readonly string bucket;

        public Endpoint_ProdPipeline(string prefix, string bucket)
        {
            this.prefix = prefix;
            this.bucket = bucket;
        }

        public void Send(string payload)
        {
            Console.WriteLine($"[telemetry {prefix}{bucket}] {payload}");
        }
    }
}
