namespace DorveRex.Core
{
    /// <summary>
    /// One questionnaire (profile info set) to pick from; Id 0 stands for none.
    /// </summary>
    public class QuestionnaireVM
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
