namespace PixelStarships
{
    public class FacebookManager : SingletonManager<FacebookManager>
    {
        public bool isLoggedIn;

        protected FacebookManager()
        {
        }

        public void Login()
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void InviteFriends()
        {
            throw new System.NotImplementedException("[Friends]");
        }
    }
}
