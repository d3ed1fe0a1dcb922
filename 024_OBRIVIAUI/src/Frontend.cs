/*
 * Serves a JavaScript bootstrap that creates the obrivia and obrivia.utils namespaces if they are
 * absent, then resets size, scroll, colors, profiles and context to empty objects. Each write
 * blocks on WriteAsync, so the lines reach the response in order.
 */
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using System;

namespace OBRIVIA.UI;

public class Frontend
{
    public void InjectContext(HttpContext context)
    {
        HttpResponse response = context.Response;

        response.ContentType = "application/javascript";

        response.WriteAsync("//NAMESPACE obrivia.utils\n").GetAwaiter().GetResult();
        // The typeof guards keep existing namespace objects, while the assignments below replace
        // their targets on every load.
        response.WriteAsync("if (typeof obrivia == 'undefined') { obrivia = new Object(); }\n").GetAwaiter().GetResult();
        response.WriteAsync("if (typeof obrivia.utils == 'undefined') { obrivia.utils = new Object(); }\n").GetAwaiter().GetResult();
        response.WriteAsync("obrivia.utils.size = new Object();\n").GetAwaiter().GetResult();
        response.WriteAsync("obrivia.utils.scroll = new Object();\n").GetAwaiter().GetResult();
        response.WriteAsync("obrivia.colors = new Object();\n").GetAwaiter().GetResult();
        response.WriteAsync("obrivia.profiles = new Object();\n").GetAwaiter().GetResult();
        response.WriteAsync("obrivia.context = new Object();\n").GetAwaiter().GetResult();

        return;
    }
}
