using ZaltaNix.Models.Requests;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Haystack;

/// <summary>
/// The AI assistant's ask and rate calls as HaystackViewModel makes them (the view model itself
/// takes the UI Dispatcher and does not run here).
/// </summary>
public class HaystackAskTests
{
    [Fact]
    public async Task Question_IsAsked_AndItsAnswerRated_TheRatingReadBack()
    {
        var server = ScriptedServer.Json(
            """{"id":31,"question":"Dosage?","answer":"10 mg","answer_found":true,"confidence":"high","rating":null}""",
            """{"id":31,"question":"Dosage?","answer":"10 mg","answer_found":true,"rating":5}""");
        var api = server.Api();

        var answer = await api.HaystackAskAsync(new HaystackAskRequest { Question = "Dosage?" });
        var rated = await api.RateHaystackResponseAsync(answer.Id, new HaystackRatingRequest { Rating = 5 });

        Assert.Equal([("/api/haystack/ask", """{"question":"Dosage?"}"""), ("/api/haystack/requests/31/rate", """{"rating":5}""")],
            server.Requests.Select(r => (r.PathAndQuery, r.Body)));
        Assert.Equal(("10 mg", true, null), (answer.Answer, answer.AnswerFound, answer.Rating));
        Assert.Equal(5, rated.Rating);
    }
}
