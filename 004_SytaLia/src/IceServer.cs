/*
 * A mutable value type that bundles a url, a user and a credential string; the constructor sets
 * all three, and ToString formats them into one line.
 */
namespace SytaLia {
    public struct IceServer 
    {
        public IceServer(string url, string user, string credential)
        {
            this.Url = url;
            this.User = user;
            this.Credential = credential;
        }

        public string Url { get; set; }
        public string User { get; set; }
        public string Credential { get; set; }

        public override string ToString()
        {
            // string.Format prints a null property as empty text between its brackets.
            return string.Format("IceServer: Url [{0}], User [{1}], Credential [{2}]", this.Url, this.User, this.Credential);
        }
    }
}
