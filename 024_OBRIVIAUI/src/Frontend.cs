using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using System;

namespace OBRIVIA.UI;

public class Frontend
{
    public async void InjectContext(HttpContext context)
    {
        HttpResponse response = context.Response;

        response.ContentType = "application/javascript";

        await response.WriteAsync("//NAMESPACE obrivia.utils\n");
        await response.WriteAsync("if (typeof obrivia == 'undefined') { obrivia = new Object(); }\n");
        await response.WriteAsync("if (typeof obrivia.utils == 'undefined') { obrivia.utils = new Object(); }\n");
        await response.WriteAsync("obrivia.utils.size = new Object();\n");
        await response.WriteAsync("obrivia.utils.scroll = new Object();\n");
        await response.WriteAsync("obrivia.colors = new Object();\n");
        await response.WriteAsync("obrivia.profiles = new Object();\n");
        await response.WriteAsync("obrivia.context = new Object();\n");

        return;
    }
}
