/*
 * Carries one status message as a data-contract object: a severity type, a code, a source, the
 * text, and two flags. Every constructor sets both flags to false. The parameterless constructor
 * sets Type to Undefined and the strings to empty, and the three-argument one sets Type to
 * Information.
 */
using System.Runtime.Serialization;

namespace DentalConfig.CAM
{
    [DataContract]
    public class CAMMessage
    {
        public enum Types
        {
            Error,
            Warning,
            Information,
            Stop,
            Undefined
        };

        [DataMember]
        public CAMMessage.Types Type { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool IsFinishedMessage { get; set; }

        [DataMember]
        public bool IsHideNotification { get; set; }

        public CAMMessage()
        {
            Type = CAMMessage.Types.Undefined;
            Code = "";
            Source = "";
            Message = "";
            IsFinishedMessage = false;
            IsHideNotification = false;
        }

        public CAMMessage(string code, string source, string message)
        {
            Type = CAMMessage.Types.Information;
            Code = code;
            Source = source;
            Message = message;
            IsFinishedMessage = false;
            IsHideNotification = false;
        }

        public CAMMessage(CAMMessage.Types type, string code, string source, string message)
        {
            Type = type;
            Code = code;
            Source = source;
            Message = message;
            IsFinishedMessage = false;
            IsHideNotification = false;
        }

        public override string ToString()
        {
            // Joins the four values with colons in the order type, code, source, message, for
            // example Error:E1:Mill:Tool broken; the two flags are not included.
            return Type + ":" + Code + ":" + Source + ":" + Message;
        }
    }
}
