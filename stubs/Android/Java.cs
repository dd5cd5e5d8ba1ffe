// Stand-in for Mono.Android's Java bindings that the app names: Java.Lang.Object and Java.Net.URI.
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Net
{
    public class URI : Java.Lang.Object
    {
        readonly string uri;

        public URI(string uri)
        {
            this.uri = uri;
        }

        public override string ToString()
        {
            return uri;
        }
    }
}
