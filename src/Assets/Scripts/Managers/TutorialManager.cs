namespace PixelStarships
{
    public class TutorialManager : SingletonManager<TutorialManager>
    {
        public static bool tutorialing;

        protected TutorialManager()
        {
        }

        public void resetStates()
        {
            throw new System.NotImplementedException("[MainScene]");
        }

        public void StepComplete(int step)
        {
            throw new System.NotImplementedException("[MainScene]");
        }
    }
}
