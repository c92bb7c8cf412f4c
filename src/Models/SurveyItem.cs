/*
 * One survey answer, tied to the answering user by AspNetUserId.
 */
namespace ralnelia.Models
{
    /// <summary>
    /// A survey answer.
    /// </summary>
    public class SurveyItem
    {
        public string AspNetUserId { get; set; }

        public string SurveyType { get; set; }

        public string SurveyResponse { get; set; }
    }
}
