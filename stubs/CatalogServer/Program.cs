// Stand-in for the Hub's online server (catalogue, packages, icons, hub update feed): it serves
// the files of data/, Range requests included, on the address given by --urls.
using Microsoft.Extensions.FileProviders;

var app = WebApplication.Create(args);
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "data")),
    ServeUnknownFileTypes = true,
});
app.Run();
