using CommunityToolkit.Mvvm.Messaging.Messages;

namespace IxbeVan.Messages;

// The list of fields that failed the check (or "Passed"), sent from MMSInstructionsViewModel to MMSInstructionsPage
public class SendFieldListMessage : ValueChangedMessage<List<string>>
{
    public SendFieldListMessage(List<string> value) : base(value)
    {
    }
}
