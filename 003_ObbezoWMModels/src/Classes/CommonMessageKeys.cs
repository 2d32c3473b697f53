namespace Obbezo.WM.Models.Classes
{
    /// <summary>
    /// This class contains a list of message types which are handled by the Messaging code.
    /// These types / keys are sent / received by all VMs which inherit from MessagingBaseVM 
    /// </summary>
    public static class CommonMessageKeys
    {
        // These are the message keys roughly ordered by category.
        // The message usage pattern is:
        // SendMessage --> message bubbles up through MessagingContainer and then to the platform.
        // HandleMessage  <--- response then bubbles back down the chain to VM that sent it.    
        public const string DisplayAlert = "DisplayAlert";
        /// <summary>
        /// The string values are what is matched at runtime, so renaming a constant is safe but
        /// changing its value breaks senders and handlers that use the literal.
        /// </summary>
        public const string DisplayQuestion = "DisplayQuestion";
        /// <summary>
        /// The value differs from the constant name; handlers match on "DisplayBlockingQuestion".
        /// </summary>
        public const string DisplayChoice = "DisplayBlockingQuestion"; //Note not named DisplayBlockingQuestion
        public const string DisplayAskInput = "DisplayAskInput";
        public const string DisplayToast = "DisplayToast";
        public const string DisplayMultiChoice = "DisplayMultiChoice";
        public const string DisplayDateTimeDialog = "DisplayDateTimeDialog";
        public const string DisplayTimePeriodDialog = "DisplayTimePeriodDialog";
        public const string BarcodeScanned = "BarcodeScanned";
        public const string NfcTagRead = "NfcTagRead";
        public const string BTConnectionRequested = "BTConnectionRequested";
        public const string QuantityWeighed = "QuantityWeighed";
        public const string QuantityWeighedRawData = "QuantityWeighedRawData";
        public const string SerialValidationRequired = "SerialValidationRequired";
        public const string MultiSerialValidationRequired = "MultiSerialValidationRequired";
        public const string SerialsRequired = "SerialsRequired";
        public const string DisplayAskPhoto = "DisplayAskPhoto";
        public const string DisplayAskFile = "DisplayAskFile";
        public const string PlaySound = "PlaySound";

        /// <summary>
        /// Background load results are reported as separate success and failure keys rather than
        /// one key carrying a flag.
        /// </summary>
        public const string BackgroundDataLoadSuccess = "BackgroundDataLoadSuccess";
        public const string BackgroundDataLoadFailure = "BackgroundDataLoadFailure";

        public const string WarehouseItemsLoading = "WarehouseItemsLoading";
        public const string WarehouseItemsLoadSuccess = "WarehouseItemsLoadSuccess";
        public const string WarehouseItemsLoadFailure = "WarehouseItemsLoadFailure";
        public const string WarehouseItemsLoadStateChanged = "WarehouseItemsLoadStateChanged";
        public const string Exception = "Exception";

        // This is a class rather than a string because particilarly with 
        // generic message we want it to be passed by reference and not
        // copied.
        public class BackgroundDataLoading { }
        /// <summary>
        /// Used as a message type rather than a string key, so it is matched by type.
        /// </summary>
        public class BackgroundDataLoadStateChanged { }
    }
}
