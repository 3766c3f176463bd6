/*
 * Defines the object graph that maps a JSON config document, whose keys are fixed by
 * JsonPropertyName, onto reactive objects. TORRALIXConfig holds a single "torralix" root with a
 * machine name, group settings, network settings and three transports that each carry a send
 * switch. Most setters go through RaiseAndSetIfChanged, so subscribers see every change.
 * Constructors and initializers fill in nested sections up front. When System.Text.Json reads a
 * document that leaves out a section, the default object built here is kept rather than left null.
 */
using Application.TORRALIX.Common;

using ReactiveUI;

using System.Text.Json.Serialization;

namespace Application.TORRALIX.Common.Serialization.TORRALIX
{
    /// <summary>
    /// Holds the send and recv group strings plus a recv_regex pattern; only the pattern gets a
    /// non-null default.
    /// </summary>
    public sealed class Groups : ReactiveObjectBase
    {
        private string _send;
        [JsonPropertyName("send")]
        public string Send
        {
            get => _send;
            set => this.RaiseAndSetIfChanged(ref _send, value);
        }
        private string _receive;
        [JsonPropertyName("recv")]
        public string Receive
        {
            get => _receive; 
            set => this.RaiseAndSetIfChanged(ref _receive, value);
        }

        private string _receiveRegex;
        [JsonPropertyName("recv_regex")]
        public string ReceiveRegex
        {
            get => _receiveRegex;
            set => this.RaiseAndSetIfChanged(ref _receiveRegex, value);
        }

        public Groups()
        {
            // Assigning ".*" through the setter means a new Groups, or JSON without recv_regex,
            // has a pattern that matches anything, while Send and Receive start null.
            ReceiveRegex = ".*";
        }
    }

    /// <summary>
    /// Wraps everything under the single "torralix" key of the document.
    /// </summary>
    public sealed class TORRALIXConfig : ReactiveObjectBase
    {
        private TORRALIXRoot _torralixRoot;

        [JsonPropertyName("torralix")]
        public TORRALIXRoot TORRALIXRoot
        {
            get => _torralixRoot;
            set => this.RaiseAndSetIfChanged(ref _torralixRoot, value);
        } 

        public TORRALIXConfig()
        {
            // Guarantees a root object even when the JSON has no "torralix" key; the assignment
            // raises a change notification during construction.
            TORRALIXRoot = new TORRALIXRoot();
        }
    }

    /// <summary>
    /// These are plain auto-properties, so replacing a whole section or the machine name raises no
    /// change notification; only the nested objects' own setters notify. MachineName has no default
    /// and stays null until set.
    /// </summary>
    public sealed class TORRALIXRoot : ReactiveObjectBase
    {
        [JsonPropertyName("machinename")]
        public string MachineName { get; set; }
        [JsonPropertyName("groups")]
        public Groups Groups { get; set; } = new Groups();
        [JsonPropertyName("networks")]
        public Networks Networks { get; set; } = new Networks();
        [JsonPropertyName("tcp")]
        public TCP TCP { get; set; } = new TCP();
        [JsonPropertyName("rudp")]
        public RUDP RUDP { get; set; } = new RUDP();
        [JsonPropertyName("unicast")]
        public Unicast Unicast { get; set; } = new Unicast();
    }

    /// <summary>
    /// DiscoveryServer has no default, so it is null unless the JSON supplies "discovery".
    /// </summary>
    public sealed class Networks : ReactiveObjectBase
    {
        private string _discoveryServer;
        [JsonPropertyName("discovery")]
        public string DiscoveryServer
        {
            get => _discoveryServer;
            set => this.RaiseAndSetIfChanged(ref _discoveryServer, value);
        } 
    }

    public sealed class RUDP : ReactiveObjectBase
    {
        private Send _send;
        [JsonPropertyName("send")]
        public Send Send
        {
            get => _send;
            set => this.RaiseAndSetIfChanged(ref _send, value);
        } 

        public RUDP()
        {
            // Each transport builds its own Send, so changing Enable on one transport never
            // affects the others.
            Send = new Send();
        }
    }

    public sealed class Send : ReactiveObjectBase
    {
        /// <summary>
        /// Nullable so an absent "enable" key (null) can be told apart from an explicit false; a
        /// new Send leaves it null.
        /// </summary>
        private bool? _enable;
        [JsonPropertyName("enable")]
        public bool? Enable
        {
            get => _enable;
            set => this.RaiseAndSetIfChanged(ref _enable, value);
        } 
    }

    public sealed class TCP : ReactiveObjectBase
    {
        private Send _send;
        [JsonPropertyName("send")]
        public Send Send
        {
            get => _send;
            set => this.RaiseAndSetIfChanged(ref _send, value);
        } 

        public TCP()
        {
            Send = new Send();
        }
    }

    public sealed class Unicast : ReactiveObjectBase
    {
        private Send _send;
        [JsonPropertyName("send")]
        public Send Send
        {
            get => _send;
            set => this.RaiseAndSetIfChanged(ref _send, value);
        } 

        public Unicast()
        {
            Send = new Send();
        }
    }
}
