namespace PixelStarships
{
    public class TrainingDesign
    {
        public int TrainingDesignId;
        public string TrainingName;
        public int Duration;
    }
}
