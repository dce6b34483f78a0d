// Stand-in for the Aspire portal server (see README).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
