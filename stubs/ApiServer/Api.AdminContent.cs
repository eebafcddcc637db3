// Stand-in for the site's API server: the endpoints of IAdminContentApiClient, POST /api/AdminContent/{Method}.
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;

namespace ApiServer;

public static class AdminContentApi
{
    public static void MapAdminContentApi(this IEndpointRouteBuilder app)
    {
        // Content endpoints add .RequireWallet(AccessLevel.Admin), FAQ endpoints .RequireWallet(AccessLevel.SiteAdmin).
        var api = app.MapApi("AdminContent");
        var content = api.MapGroup("").RequireWallet(AccessLevel.Admin);
        var faqs = api.MapGroup("").RequireWallet(AccessLevel.SiteAdmin);

        content.MapPost("/GetPagedContents", (Call c) => Api.Ok(c.Store.Contents.ToPage(c.Arg<PageRequest>("request"))));
        content.MapPost("/AddContent", (Call c) =>
        {
            var entry = Checked(c, c.Arg<Content>("content"));
            c.Store.Contents.Add(new Content { Id = Store.NextId(c.Store.Contents), Key = entry.Key, Value = entry.Value ?? "" });
            return Api.Ok();
        });
        content.MapPost("/UpdateContent", (Call c) =>
        {
            var entry = Checked(c, c.Arg<Content>("content"));
            var stored = c.Store.Contents.FirstOrDefault(x => x.Id == entry.Id) ?? throw new InvalidOperationException($"Content {entry.Id} not found");
            (stored.Key, stored.Value) = (entry.Key, entry.Value ?? "");
            return Api.Ok();
        });
        content.MapPost("/AddOrUpdateContent", (Call c) => { Upsert(c, c.Arg<Content>("content")); return Api.Ok(); });
        content.MapPost("/AddOrUpdateContents", (Call c) =>
        {
            foreach (var entry in c.Arg<List<Content>>("contents") ?? new()) Upsert(c, entry);
            return Api.Ok();
        });
        content.MapPost("/DeleteContent", (Call c) => c.Store.Contents.RemoveAll(x => x.Id == c.Arg<int>("id")) > 0 ? Api.Ok() : Api.Fail($"Content {c.Arg<int>("id")} not found"));

        faqs.MapPost("/GetPagedFaqs", (Call c) => Api.Ok(c.Store.Faqs.ToPage(c.Arg<PageRequest>("request"))));
        faqs.MapPost("/AddFaq", (Call c) =>
        {
            var faq = c.Arg<Faq>("faq");
            // The create form has no order: a new FAQ goes last.
            c.Store.Faqs.Add(new Faq { Id = Store.NextId(c.Store.Faqs), Order = faq.Order != 0 ? faq.Order : c.Store.Faqs.Select(x => x.Order).DefaultIfEmpty().Max() + 1, Question = faq.Question, Answer = faq.Answer });
            return Api.Ok();
        });
        faqs.MapPost("/UpdateFaq", (Call c) =>
        {
            var faq = c.Arg<Faq>("faq");
            var stored = c.Store.Faqs.FirstOrDefault(x => x.Id == faq.Id) ?? throw new InvalidOperationException($"FAQ {faq.Id} not found");
            (stored.Order, stored.Question, stored.Answer) = (faq.Order, faq.Question, faq.Answer);
            return Api.Ok();
        });
        faqs.MapPost("/DeleteFaq", (Call c) => c.Store.Faqs.RemoveAll(x => x.Id == c.Arg<int>("id")) > 0 ? Api.Ok() : Api.Fail($"FAQ {c.Arg<int>("id")} not found"));
    }

    /// <summary>A content entry needs a key, and keys are unique (the site looks entries up by key).</summary>
    private static Content Checked(Call c, Content? entry)
    {
        if (string.IsNullOrWhiteSpace(entry?.Key)) throw new InvalidOperationException("A content entry needs a key");
        if (c.Store.Contents.Any(x => x.Key == entry.Key && x.Id != entry.Id)) throw new InvalidOperationException($"Content with key {entry.Key} already exists");
        return entry;
    }

    /// <summary>Updates the entry of the same key, else adds it.</summary>
    private static void Upsert(Call c, Content? entry)
    {
        if (string.IsNullOrWhiteSpace(entry?.Key)) throw new InvalidOperationException("A content entry needs a key");
        if (c.Store.Contents.FirstOrDefault(x => x.Key == entry.Key) is { } stored) stored.Value = entry.Value ?? "";
        else c.Store.Contents.Add(new Content { Id = Store.NextId(c.Store.Contents), Key = entry.Key, Value = entry.Value ?? "" });
    }
}
