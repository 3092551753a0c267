/*
 * Messenger payloads: FaceID_Message carries a parsed FaceIDParser, and FaceID_NoFaceMessage is an
 * empty class with no data.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Verification.Message
{
    class FaceID_Message : ValueChangedMessage<Model.Parser.FaceIDParser>
    {
       
        public FaceID_Message(Model.Parser.FaceIDParser parser) : base(parser)
        {
        }
    }

    class FaceID_NoFaceMessage
    {

    }

}
