using LitJson;
using Xunit;

namespace Tests.Game
{
    /// <summary>J18: the ability questionnaire as QuestionUI hands the server's data to QuestionMan.</summary>
    public class QuestionManTests
    {
        [Fact]
        public void ParseQuestion_KeepsServerOrder_AndReplacesTheLastQuestionnaire()
        {
            QuestionMan man = new QuestionMan();
            man.ParseQuestion(JsonMapper.ToObject(
                "[{\"title\":\"How often do you ride?\",\"options\":[\"Never\",\"Weekly\",\"Daily\"]},"
                + "{\"title\":\"Longest ride?\",\"options\":[\"<1 h\",\">1 h\"]}]"));

            Assert.Equal(2, man.questionList.Count);
            Assert.Equal("Longest ride?", man.questionList[1].title);
            Assert.Equal(new[] { "Never", "Weekly", "Daily" }, man.questionList[0].optionList);
            Assert.Equal(new[] { "<1 h", ">1 h" }, man.questionList[1].optionList);

            // QuestionUI fetches again each time it opens: the list is rebuilt, not appended to.
            man.ParseQuestion(JsonMapper.ToObject("[{\"title\":\"Goal?\",\"options\":[\"Fitness\"]}]"));
            Assert.Single(man.questionList);
            Assert.Equal("Goal?", man.questionList[0].title);
        }
    }
}
