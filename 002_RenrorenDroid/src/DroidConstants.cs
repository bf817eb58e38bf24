namespace Renroren.Droid
{
    /// <summary>
    /// Keys and values shared across the Android project; string values here are matched by name
    /// elsewhere, so changing one changes what gets looked up.
    /// </summary>
    public static class DroidConstants
    {
        // Font Key
        public const string FONT = "fonts/ITCAvantGardeStd-Md.ttf";

        // MvvmCross binding keys
        public const string LAYOUT_CHANGE_BINDING_KEY = "LayoutChange";
        /// <summary>
        /// Binding keys are matched by string, so renaming one breaks every binding that uses the
        /// old name.
        /// </summary>
        public const string FRAME_BINDING_KEY = "Frame";

        // Cloud messaging preference keys
        public const string FIREBASE_TOKEN_KEY = "FIREBASE_TOKEN";
        public const string FIREBASE_TOKEN_REFRESH_DATE_KEY = "FIREBASE_TOKEN_REFRESH_DATE_UTC";

        // Server keys to identify a customer when making a REST request from Android
        public const string HYBRIS_ID_KEY = "HYBRIS_ID";

        /// <summary>
        /// Android identifies a created channel by its ID, so changing the ID registers a new
        /// channel.
        /// </summary>
        public const string FCMChannelID = "Renroren_Notification_Channel_ID";
        public const string FCMChannelName = "Renroren Notification";
        public const string FCMChannelDesc = "Channel to send notification for Renroren App";
        public const string FCMExtraName = "Renroren_Notification";

        public const string GOOGLE_ANALYTICS_TRACKING_ID = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";
    }
}
