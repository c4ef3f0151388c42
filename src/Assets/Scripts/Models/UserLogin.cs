namespace PixelStarships
{
    public class UserLogin
    {
        public int UserId;
        public string accessToken;
    }
}
