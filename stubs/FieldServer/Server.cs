// Stand-in for the project server, the ID server, the BIM proxy, the binary upload and FreeBIM's
// sign-up, on one address: each entry point reads an XML command in the app's RPC codec (the
// sign-up a form) and answers it from the store (the seed and everything posted since).
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalbedexShared.RPC;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace FieldServer
{
	public sealed class Server : IDisposable
	{
		public const string DefaultUrl = "http://localhost:54799";

		public Store Store { get; }
		readonly WebApplication _app;

		Server(WebApplication app, Store store)
		{
			_app = app;
			Store = store;
		}

		public static Server Start(string url, string seedPath)
		{
			var store = Store.Load(seedPath);
			var builder = WebApplication.CreateBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls(url);
			var app = builder.Build();
			var field = new FieldService(store);
			var id = new IdService(store);
			app.MapPost("/EntryPoints/Mobile/FieldServiceMobile.aspx", context => Answer(context, field.Handle));
			app.MapPost("/id/service.aspx", context => Answer(context, id.Handle));
			app.MapGet("/mobileversions{product}.xml", () => Results.Text(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mobileversions.xml")), "text/xml"));
			var bim = new BimService(store, url);
			app.MapPost("/EntryPoints/Mobile/BIMProxy.aspx", context => Answer(context, bim.Handle));
			app.MapGet("/bim/drawings/{id:int}/{file}", (int id, string file) => bim.DrawingFile(id, file) is string xml ? Results.Text(xml, "text/xml") : Results.NotFound());
			app.MapGet("/bim/drawings/{id:int}.zip", (int id) => bim.DrawingZip(id) is byte[] zip ? Results.Bytes(zip, "application/zip") : Results.NotFound());
			app.MapGet("/bim/models/{buildingBaseID:int}/model.json", (int buildingBaseID) => FieldService.BimModelDownload(store, buildingBaseID));
			app.MapPost("/binaryupload.aspx", context => Answer(context, new UploadService(store).Handle));
			var signup = new SignupService(store);
			app.MapPost("/service/FreeBim/Signup.aspx", async context => await signup.Handle(await context.Request.ReadFormAsync()).ExecuteAsync(context));
			app.MapGet("/files/{uploadID}/{name}", (HttpContext context) => FieldService.FileStoreDownload(store, context));
			app.MapGet("/reports/{key}/{name}", (HttpContext context) => FieldService.ReportDownload(store, context));
			app.MapGet("/activityfiles/{guid}/{name}", (string guid) => FieldService.ActivityFileDownload(store, guid));
			// The forms of PDF-type checklist templates, from files/.
			app.MapGet("/checklistforms/{name}", (string name) => File.Exists(Path.Combine(AppContext.BaseDirectory, "files", Path.GetFileName(name)))
				? Results.File(Path.Combine(AppContext.BaseDirectory, "files", Path.GetFileName(name)), "application/pdf") : Results.NotFound());
			app.MapGet("/captures/{slot}.jpg", (string slot) => FieldService.CaptureDownload(store, slot));
			app.MapGet("/taskfiles/{slot}/{name}", (string slot) => FieldService.TaskFileDownload(store, slot));
			app.Start();
			return new Server(app, store);
		}

		public void WaitForShutdown() => _app.WaitForShutdown();

		public void Dispose()
		{
			_app.StopAsync().Wait();
			((IDisposable)_app).Dispose();
		}

		static async Task Answer(HttpContext context, Func<Command, object> handle)
		{
			XElement answer;
			try
			{
				var command = new Command(XElement.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()));
				var value = handle(command);
				answer = RpcSerializer.Serialize("Response", value?.GetType() ?? typeof(object), value);
			}
			catch (CommandException e)
			{
				answer = new XElement("Error", new XAttribute("Result", e.Result), new XAttribute("Message", e.Message));
			}
			catch (Exception e)
			{
				answer = new XElement("Error", new XAttribute("Result", "ServerError"), new XAttribute("Message", e.Message));
			}
			context.Response.ContentType = "text/xml";
			await context.Response.WriteAsync(answer.ToString(SaveOptions.DisableFormatting));
		}
	}
}
