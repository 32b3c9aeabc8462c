/*
 * Holds one shared instance each of the audio, network, telephony and key store services, all
 * created once by the static constructor.
 */
namespace IxveZa
{
    public class PlatformStuff
    {
        public static readonly AudioStuff Audio;
        public static readonly NetworkStuff Network;
        public static readonly TelephonyStuff Telephony;
        public static readonly KeyStoreStuff KeyStore;

        static PlatformStuff ()
        {
            Audio = new AudioStuff ();
            Network = new NetworkStuff ();
            Telephony = new TelephonyStuff ();
            KeyStore = new KeyStoreStuff ();
        }

        /// <summary>
        /// Audio and network need this call before use, since their system service handles are set
        /// only in their Init.
        /// </summary>
        public static void Init (Android.Content.Context context)
        {
            Audio.Init (context);
            Network.Init (context);
            Telephony.Init (context);
            KeyStore.Init (context);
        }
    }
}
