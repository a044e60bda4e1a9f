using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Web.Services;
using System.Xml.Serialization;

namespace SeltaNia
{
    /// <summary>
    /// Describes a SiLA command that is currently known by the device or the queue of commands.
    /// </summary>
    [DataContract(Name = "CommandDescription", Namespace = "http://sila.coop")]
    public struct CommandDescription
    {
        /// <summary>
        /// The Order values fix the element sequence on the wire, so renumbering or reordering
        /// these members changes the message layout.
        /// </summary>
        [DataMember(Name = "requestId", IsRequired = true, Order = 1)]
        private int requestId;

        [DataMember(Name = "commandName", IsRequired = true, Order = 2)]
        private string commandName;

        [DataMember(Name = "queuePosition", IsRequired = true, Order = 3)]
        private int queuePosition;

        /// <summary>
        /// Null while the command is queued and not yet running.
        /// </summary>
        [DataMember(Name = "startedAt", IsRequired = true, Order = 4)]
        private DateTime? startedAt;

        /// <summary>
        /// Stored as the enum but exposed as a string, so callers never depend on SubState
        /// directly.
        /// </summary>
        [DataMember(Name = "currentState", IsRequired = true, Order = 5)]
        private SubState? currentState;

        /// <summary>
        /// Null means the command is not waiting; a number is the count of further data packages
        /// expected.
        /// </summary>
        [DataMember(Name = "dataWaiting", IsRequired = true, Order = 6)]
        private int? dataWaiting;

        /// <summary>
        /// The ID of the command in the Service.
        /// </summary>
        public int RequestId
        {
            get { return this.requestId; }
            internal set { this.requestId = value; }
        }

        /// <summary>
        /// The name of the command in the document.
        /// </summary>
        public string CommandName
        {
            get { return this.commandName; }
            internal set { this.commandName = value; }
        }

        /// <summary>
        /// The order of execution in the command queue.
        /// </summary>
        public int QueuePosition
        {
            get { return this.queuePosition; }
            internal set { this.queuePosition = value; }
        }

        /// <summary>
        /// If the command is currently being executed, this shows the time in UTC when the command started. 
        /// </summary>
        public DateTime? StartedAt
        {
            get { return this.startedAt; }
            internal set { this.startedAt = value; }
        }

        /// <summary>
        /// The current state of the command
        /// </summary>
        public string CurrentState
        {
            get { return this.currentState == null ? null : this.currentState.ToString(); }
            // Enum.Parse throws on null or on a name that is not a SubState member, so a null
            // state cannot be set through this property.
            internal set { this.currentState = Enum.Parse(typeof(SubState), value) as SubState?; }
        }

        /// <summary>
        /// If the command is currently waiting for additional data, this will give the number of additional data packages expected by the command. 
        /// </summary>
        public int? DataWaiting
        {
            get { return this.dataWaiting; }
            internal set { this.dataWaiting = value; }
        }
    }
}
