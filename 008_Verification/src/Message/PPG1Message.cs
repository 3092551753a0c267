/*
 * Messenger payload whose value is a parsed PPG1Parser, handed to the ValueChangedMessage base
 * unchanged.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Verification.Message
{
    class PPG1Message : ValueChangedMessage<Model.Parser.PPG1Parser>
    {
        public PPG1Message(Model.Parser.PPG1Parser parser) : base(parser)
        {
        }
    }
}
