/*
 * Builds by hand the contexts Razor needs to run a view without MVC routing: a fresh
 * DefaultHttpContext, empty route data and action descriptor, view data holding only the model,
 * and temp data. It then waits synchronously while the view renders into a StringWriter and
 * returns the text written.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;

namespace Oblatix.CyveTor.Server.Web
{
    /// <summary>
    /// Renders Views/Mail/{name}.cshtml with a model to HTML, outside any request.
    /// </summary>
    public class RazorViewToStringRenderer
    {
        private readonly IRazorViewEngine _viewEngine;
        private readonly ITempDataProvider _tempDataProvider;

        public RazorViewToStringRenderer(IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider)
        {
            _viewEngine = viewEngine;
            _tempDataProvider = tempDataProvider;
        }

        public string RenderViewToString(string name, object model)
        {
            // Views resolve injected services from RequestServices, here Startup.HostServices,
            // because no request supplies them.
            var httpContext = new DefaultHttpContext { RequestServices = Startup.HostServices };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());
            // An absolute path needs no executing file path, hence null. For example, name
            // "Report" gives /Views/Mail/Report.cshtml, and a missing file throws.
            var view = _viewEngine.GetView(null, "/Views/Mail/" + name + ".cshtml", true).View
                       ?? throw new InvalidOperationException("No view for mail template " + name);
            using var writer = new StringWriter();
            var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
            var viewContext = new ViewContext(actionContext, view, viewData, new TempDataDictionary(httpContext, _tempDataProvider), writer, new HtmlHelperOptions());
            // Blocks the calling thread until the view has written everything.
            view.RenderAsync(viewContext).GetAwaiter().GetResult();
            return writer.ToString();
        }
    }
}
