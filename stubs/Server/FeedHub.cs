// Stand-in for the company server's live feed: a client connects to /hub?type=T and joins group T;
// the server sends "Push"(int index, Msg msg) to that group (see /api/publish in Program.cs).
using Microsoft.AspNetCore.SignalR;

public sealed class FeedHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        string type = Context.GetHttpContext()?.Request.Query["type"].ToString() ?? "";
        await Groups.AddToGroupAsync(Context.ConnectionId, type);
        await base.OnConnectedAsync();
    }
}
