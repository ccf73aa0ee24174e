// Stand-in for XNA 4.0 on this host: the sign-in service. Nobody is signed in here.
namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    public abstract class SignedInGamer : Gamer
    {
    }

    public sealed class SignedInGamerCollection
    {
        internal SignedInGamerCollection()
        {
        }

        /// <summary>
        /// The gamer signed in at that index: always null here.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }
}
