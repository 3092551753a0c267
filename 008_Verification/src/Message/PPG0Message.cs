/*
 * Messenger payload whose value is a parsed PPG0Parser, handed to the ValueChangedMessage base
 * unchanged.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Verification.Message
{
    class PPG0Message : ValueChangedMessage<Model.Parser.PPG0Parser>
    {        
        public PPG0Message(Model.Parser.PPG0Parser parser) : base(parser)
        {
        }
    }
}
