/*
 * Renders the FAQ, privacy and terms pages through the app shell against the test API and checks
 * their text. The FAQ page loads its questions, keeps each answer hidden until its accordion
 * button is clicked, and shows its own error content when its HTTP client cannot reach the API.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace ZenmeLin.Tests;

public class PagesTests(ApiFactory api) : AppTestContext(api)
{
    [Fact]
    public void FaqListsTheQuestionsAndOpensAnAnswer()
    {
        var app = RenderApp("/faq");

        app.WaitForAssertion(() => Assert.Contains("What is ZenmeLin?", app.Markup), Wait);
        Assert.DoesNotContain("lets owners of .eth domains", app.Markup);

        app.FindAll(".accordion-button").First(b => b.TextContent.Contains("What is ZenmeLin?")).Click();

        app.WaitForAssertion(() => Assert.Contains("lets owners of .eth domains", app.Find("main").InnerHtml), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void FaqShowsItsErrorWhenTheApiCannotBeReached()
    {
        // Registering another HttpClient before rendering sends the FAQ page's requests to this
        // local address instead of the test API, so its fetch fails and the error content is
        // expected.
        Services.AddSingleton(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9/") });
        var app = RenderApp("/faq");

        app.WaitForAssertion(() => Assert.Contains("Error retrieving FAQs", app.Markup), Wait);
    }

    [Fact]
    public void PrivacyAndTermsShowTheirText()
    {
        var privacy = RenderApp("/privacy");
        Assert.Contains("Privacy Policy", privacy.Markup);

        var terms = RenderApp("/terms");
        terms.WaitForAssertion(() => Assert.Contains("Transactions you sign are final", terms.Markup), Wait);
    }
}
