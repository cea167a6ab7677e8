/*
 * Three public boolean fields, false until set, form a plain mutable holder.
 */
namespace SytaLia {
    public class Capabilities {
        public bool CanPublish;
        public bool CanSubscribe;
        public bool CanForceMute;
    }
}
