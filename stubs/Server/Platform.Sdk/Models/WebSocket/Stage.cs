// Stand-in for the platform SDK server stages: a stage only names where the game says the server is; nothing connects to it.
using System.Collections.Generic;

namespace Platform.Sdk.Models.WebSocket
{
    public class Stage
    {
        public string Name { get; }

        public Stage(string name)
        {
            Name = name;
        }
    }

    public class FixedDomainStage : Stage
    {
        public FixedDomainStage(string domain) : base(domain)
        {
        }
    }

    public class ApiStage : Stage
    {
        public ApiStage(string apiPath) : base(apiPath)
        {
        }
    }

    public static class Stages
    {
        public static readonly Stage CLIENT = new Stage("client");
        public static readonly Stage DEMO = new Stage("demo");
        public static readonly Stage DEV = new Stage("dev");
        public static readonly Stage IDE = new Stage("ide");
        public static readonly Stage INTEGRATION = new Stage("integration");
        public static readonly Stage LOCAL = new Stage("local");
        public static readonly Stage OPS = new Stage("ops");
        public static readonly Stage PREPROD = new Stage("preprod");
        public static readonly Stage PROD = new Stage("prod");
        public static readonly Stage SANDBOX = new Stage("sandbox");
        public static readonly Stage STABLE = new Stage("stable");
        public static readonly Stage TEST = new Stage("test");
    }

    public enum SessionFlag
    {
        DEVELOPER,
        TEST,
        ARTIST
    }

    public class GlobalMessage
    {
        public string messageType;
        public Dictionary<string, string> data = new Dictionary<string, string>();
    }
}
