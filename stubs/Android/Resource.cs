// Stand-in of the Android platform for running the app off-device: the ids that aapt gives the app's
// resources in src/Resources, which the app's Resource class inherits.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Id
        {
            public const int button = 0x7f080000;
            public const int messageView = 0x7f080001;
            public const int progressBar = 0x7f080002;
            public const int textSerialNumber = 0x7f080003;
            public const int textVersion = 0x7f080004;
        }

        public class Layout
        {
            public const int activity_main = 0x7f0b0000;
            public const int fragment_messagingcenter = 0x7f0b0001;
        }

        public class String
        {
            public const int app_name = 0x7f100000;
        }
    }
}
