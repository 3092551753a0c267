/*
 * Messenger payloads: UpdatePrivilegeMessage carries a Privilege value, and
 * RequestUpdatePrivilegeMessage carries only the int given to its constructor, stored as Value
 * without interpretation.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Verification.Message
{
    class UpdatePrivilegeMessage : ValueChangedMessage<Model.Privilege>
    {
        public UpdatePrivilegeMessage(Model.Privilege value) : base(value)
        {
        }


    }

    class RequestUpdatePrivilegeMessage : ValueChangedMessage<int>
    {


        public RequestUpdatePrivilegeMessage(int dummy) : base(dummy)
        {
        }
    }
}
