/*
 * Gathers the message keys, message type names and toggle-button tag values used across the
 * commander, along with two small UI helpers. ResetStatus clears the status of each command item
 * in a list view, and ToggleButtonClick steps a three-state button through its tags.
 */
using System.Windows.Controls;



namespace SmartFrame.Modules.View.SequenceCommander
{
    public static class SequenceCommanderUtils
    {
        public const string ToggleStateChanged = "ToggleStateChanged";
        public const string CommandListChanged = "CommandListChanged";
        public const string SequenceListChanged = "SequenceListChanged";
        public const string ItemListChanged = "ItemListChanged";
        public const string SelectCommand = "SelectCommand";
        public const string PickCommand = "PickCommand";

        public const string PickSequence = "PickSequence";

        public const string SelectSequence = "SelectSequence";
        public const string SelectItem = "SelectItem";
        public const string SendQueryError = "SendQueryError";
        public const string SendQueryWarning = "SendQueryWarning";
        public const string RemoveItem = "RemoveItem";
        /// <summary>
        /// The value differs from the constant's name, as it also does for ResetStatusResultStatus,
        /// SendNamedSequence and the favourite keys, so both sides of a message should use the
        /// constant rather than retyping its text.
        /// </summary>
        public const string SendItemInBatch = "SendItem";
        public const string CommanderResult = "CommanderResult";
        public const string ResetResultStatus = "ResetResult";

        public const string SendNamedSequence = "SendingSequence";
        public const string AddToFavorites = "FavoriteAdd";
        public const string RemoveFromFavorites = "FavoriteRemove";
        public const string MoveUpFavorites = "FavoriteUp";
        public const string MoveDownFavorites = "FavoriteDown";
        public const string MoveToFavoritesBegin = "FavoriteTop";
        public const string MoveToFavoritesEnd = "FavoriteBottom";
        public const string MoveFavoritesFromTo = "FavoriteMove";
        public const string FavoritesChanged = "FavoritesChanged";

        public const string msgTypeFree = "Free";
        public const string msgTypeFreeFD = "FreeFD";


        /// <summary>
        /// The three tag states of a toggle button, cycled by ToggleButtonClick.
        /// </summary>
        public const string btnTagOn = "On";
        public const string btnTagOff = "Off";
        public const string btnTagAuto = "Auto";

        public static void ResetStatus(ListView List)
        {
            foreach (var listView in List.Items)
            {
                // The pattern match skips every item that is not a command item; each command item
                // is given a null status.
                if (listView is Controls.SMSCommandListItem SMSListItem)
                {
                    SMSListItem.SetStatus(null);
                }
            }
        }

        public static void ToggleButtonClick(System.Windows.Controls.Primitives.ToggleButton tButton)
        {
            if (tButton == null)
            {
                return;
            }

            // Cycles On to Auto, Auto to Off and Off to On, so three clicks starting from On lead
            // back to On. A tag with any other text is left unchanged.
            switch (tButton.Tag.ToString())
            {
                case btnTagOn:
                    tButton.Tag = btnTagAuto;
                    break;

                case btnTagOff:
                    tButton.Tag = btnTagOn;
                    break;

                case btnTagAuto:
                    tButton.Tag = btnTagOff;
                    break;
            }
        }
    }
}
