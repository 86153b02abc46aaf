/*
 * Sets up the MVC web application's URL routing and hooks its application, session and request
 * lifecycle events. At start-up, area registrations run first. RegisterRoutes then adds ignore
 * rules, the empty-URL home route, prefixed per-area routes each bound to controller namespaces
 * and an area token, and the generic Grid and Tree routes last. Routing takes the first route that
 * matches, so this order decides which route handles a URL. Every lifecycle handler forwards to
 * the IModelStorage service from ServiceLocator, passing the login GUID and session ID at session
 * start and end. Session_Start also builds a new UserContext from the client address, system
 * codes, query-string overrides, browser language and configured master language, and stores it
 * under the session key that Session_End reads back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Fenlalio.CommonLibrary.AOP;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.CommonLibrary.MvcLib.Helpers;
using Fenlalio.CommonLibrary.MvcLib.ModelStorage;
using Fenlalio.CommonLibrary.MvcLib.ModelStorage.InMemory;
using Fenlalio.CommonLibrary.Common.Helpers;
using Fenlalio.CommonLibrary.Security;
using Fenlalio.Translator.Services.Contracts.Core;
using Fenlalio.CommonLibrary.MvcLib.Theming;

namespace AlneDex.Web.Public
{
  /// <summary>
  /// ASP.NET wires the Application_* and Session_* methods below to application events by their
  /// names, so renaming any of them silently stops it from running.
  /// </summary>
  public class MvcApplication : HttpApplication
  {
    /// <summary>
    /// Adds routes in priority order, because an incoming URL is handled by the first registered
    /// route it matches. The literal area prefixes keep the area routes apart, and the generic Grid
    /// and Tree patterns come last so they only catch URLs that no prefixed route took.
    /// </summary>
    protected void RegisterRoutes(RouteCollection routes)
    {
      // The catch-all parameter takes the whole path, and routing anchors the regex constraint to
      // it. For example, "img/favicon.ico" matches and is left to static file handling instead of
      // reaching a controller.
      routes.IgnoreRoute("{*favicon}", new
      {
#pragma warning disable 1734
        favicon = @"(.*/)?favicon.ico(/.*)?"
#pragma warning restore 1734
      });

      // Requests for .axd handler resources, such as WebResource.axd, are passed to their handlers
      // instead of MVC.
      routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
      
      // Matches only the empty path, the application root. The namespace array makes controller
      // lookup for "Home" look in the Common controllers first, so same-named controllers in other
      // areas do not cause an ambiguity error.
      Route route = routes.MapRoute(
      "Home_Default",
      "", new
      {
        controller = "Home",
        action = "Index"
      },
      new[] { "AlneDex.Mvc.Community.Common.Controllers" }
      );
      // MapRoute does not set an area itself. This token is what makes view lookup and URL
      // generation treat the matched controller as part of the Common area.
      route.DataTokens["area"] = "Common";
      // Routes registered without a namespace array, such as Grid and Tree, use this default
      // namespace when resolving controllers.
      ControllerBuilder.Current.DefaultNamespaces.Add("AlneDex.Mvc.Community.Common.Controllers");

      // Area routes of this shape need the literal prefix, while controller, action and objectid
      // fall back to their defaults. For example, "/Archive/Items/Show/42" gives controller Items,
      // action Show and objectid "42", and "/Archive" alone gives Home/Default with no objectid.
      route = routes.MapRoute(
      "Archive1",                                           // Route name
      "Archive/{controller}/{action}/{objectid}",                           // URL with parameters
      new
      {
        controller = "Home",
        action = "Default",
        objectid = UrlParameter.Optional
      },
      new[] { "Fenlalio.CommonLibrary.MvcBase.Archive.Controllers" }
      );
      route.DataTokens["area"] = "Archive";

      route = routes.MapRoute(
         "Administration1",                                           // Route name
         "Administration/{controller}/{action}/{objectid}",                           // URL with parameters
         new
         {
           controller = "Home",
           action = "Default",
           objectid = UrlParameter.Optional
         },
         new[] {"AlneDex.Mvc.Community.Administration.Controllers"}
     );
      route.DataTokens["area"] = "Administration";
      
      route = routes.MapRoute(
     "Administrativedocuments1",                                           // Route name
     "Administrativedocuments/{controller}/{action}/{objectid}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
     new[] { "AlneDex.Mvc.Community.Administrativedocuments.Controllers" }
      );

      route.DataTokens["area"] = "Administrativedocuments";

      // The {args} variants have no default for args, so they only match five-segment URLs. A
      // four-segment Administrativedocuments URL has already matched the route registered just
      // before this one.
      route = routes.MapRoute(
  "Administrativedocuments2",                                           // Route name
  "Administrativedocuments/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
  new
  {
    controller = "Home",
    action = "Default",
    objectid = UrlParameter.Optional
  },
  new[] { "AlneDex.Mvc.Community.Administrativedocuments.Controllers" }
   );

      route.DataTokens["area"] = "Administrativedocuments";

      route = routes.MapRoute(
"Categories1",                                           // Route name
"Categories/{controller}/{action}/{objectid}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.Categories.Controllers" }
);
      route.DataTokens["area"] = "Categories";

      route = routes.MapRoute(
          "Referencedata",                                           // Route name
          "Referencedata/{controller}/{action}/{objectid}",                           // URL with parameters
          new
          {
            controller = "Home",
            action = "Default",
            objectid = UrlParameter.Optional
          },
          new[] { "AlneDex.CommonBusiness.Mvc.Referencedata.Controllers" }
      );
      route.DataTokens["area"] = "Referencedata";
      
      route = routes.MapRoute(
"Tendering1",                                           // Route name
"Tendering/{controller}/{action}/{objectid}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.Tendering.Controllers" }
);
      route.DataTokens["area"] = "Tendering";


      route = routes.MapRoute(
"APP1",                                           // Route name
"App/{controller}/{action}/{objectid}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.App.Controllers" }
);
      route.DataTokens["area"] = "App";

      route = routes.MapRoute(
  "Receiverdata1",                                           // Route name
  "Receiverdata/{controller}/{action}/{objectid}",                           // URL with parameters
  new
  {
    controller = "Home",
    action = "Default",
    objectid = UrlParameter.Optional
  },
  new[] { "AlneDex.PaymentGateway.Mvc.Receiverdata.Controllers" }
  );
      route.DataTokens["area"] = "Receiverdata";
      
      route = routes.MapRoute(
"Catalogs1",                                           // Route name
"Catalogs/{controller}/{action}/{objectid}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.Catalogs.Controllers" }
);
      route.DataTokens["area"] = "Catalogs";

      // This area and its {args} variant search two namespaces, so a controller name must be
      // unique across both to avoid an ambiguity error.
      route = routes.MapRoute(
 "Common1",                                           // Route name
 "Common/{controller}/{action}/{objectid}",                           // URL with parameters
 new
 {
   controller = "Home",
   action = "Default",
   objectid = UrlParameter.Optional
 },
  new[] { "AlneDex.Mvc.Community.Common.Controllers", "AlneDex.Web.Public.Areas.Common.Views.HelpRedirect" }
 );
      route.DataTokens["area"] = "Common";

      route = routes.MapRoute(
"Common2",                                           // Route name
"Common/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.Common.Controllers", "AlneDex.Web.Public.Areas.Common.Views.HelpRedirect" }
);
      route.DataTokens["area"] = "Common";

      route = routes.MapRoute(
 "Businessunits1",                                           // Route name
 "Businessunits/{controller}/{action}/{objectid}",                           // URL with parameters
 new
 {
   controller = "Home",
   action = "Default",
   objectid = UrlParameter.Optional
 },
      new[] { "AlneDex.Mvc.Community.Businessunits.Controllers" }
 );
      route.DataTokens["area"] = "Businessunits";
      route = routes.MapRoute(
"Businessunits2",                                           // Route name
"Businessunits/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
     new[] { "AlneDex.Mvc.Community.Businessunits.Controllers" }
);
      route.DataTokens["area"] = "Businessunits";

      // Registered before Users1 with the same URL pattern. A four-segment Users URL therefore
      // matches here and resolves controllers from the Categories namespace, while view lookup and
      // URL generation treat it as the Users area.
      route = routes.MapRoute(
"UserMergedSearch",                                           // Route name
"Users/{controller}/{action}/{objectid}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
new[] { "AlneDex.Mvc.Community.Categories.Controllers" }
);
      route.DataTokens["area"] = "Users";

      route = routes.MapRoute(
     "UserMergedSearch2",                                           // Route name
     "Users/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
     new[] { "AlneDex.Mvc.Community.Categories.Controllers" }
     );
      route.DataTokens["area"] = "Users";

      route = routes.MapRoute(
 "Companies1",                                           // Route name
 "Companies/{controller}/{action}/{objectid}",                           // URL with parameters
 new
 {
   controller = "Home",
   action = "Default",
   objectid = UrlParameter.Optional
 },
    new[] { "AlneDex.Mvc.Community.Companies.Controllers" }
 );
      route.DataTokens["area"] = "Companies";

      route = routes.MapRoute(
"Companies2",                                           // Route name
"Companies/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
  new[] { "AlneDex.Mvc.Community.Companies.Controllers" }
);
      route.DataTokens["area"] = "Companies";

      // An incoming four-segment Companies URL is taken earlier by Companies1, which binds the
      // last segment to objectid rather than args.
      route = routes.MapRoute(
"Companies3",                                           // Route name
"Companies/{controller}/{action}/{args}",                           // URL with parameters
new
{
  controller = "Home",
  action = "Default",
  objectid = UrlParameter.Optional
},
 new[] { "AlneDex.Mvc.Community.Companies.Controllers" }
);
      route.DataTokens["area"] = "Companies";

      route = routes.MapRoute(
     "Businesscards1",                                           // Route name
     "Businesscards/{controller}/{action}/{objectid}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
        new[] { "Fenlalio.CommonLibrary.MvcBase.Businesscards.Controllers" }
    );
      route.DataTokens["area"] = "Businesscards";

      route = routes.MapRoute(
 "Services1",                                           // Route name
 "Services/{controller}/{action}/{objectid}",                           // URL with parameters
 new
 {
   controller = "Home",
   action = "Default",
   objectid = UrlParameter.Optional
 },
   new[] { "AlneDex.Mvc.Community.Services.Controllers" }
 );
      route.DataTokens["area"] = "Services";

      route = routes.MapRoute(
     "Services2",                                           // Route name
     "Services/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "AlneDex.Mvc.Community.Services.Controllers" }
     );
      route.DataTokens["area"] = "Services";
      route = routes.MapRoute(
 "Users1",                                           // Route name
 "Users/{controller}/{action}/{objectid}",                           // URL with parameters
 new
 {
   controller = "Home",
   action = "Default",
   objectid = UrlParameter.Optional
 },
    new[] { "AlneDex.Mvc.Community.Users.Controllers" }
 );
      route.DataTokens["area"] = "Users";

      route = routes.MapRoute(
     "Users2",                                           // Route name
     "Users/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "AlneDex.Mvc.Community.Users.Controllers" }
     );
      route.DataTokens["area"] = "Users";

      // Same shape as Companies3. A four-segment Users URL has already matched an earlier Users
      // route, so here too the fourth segment is bound as objectid.
      route = routes.MapRoute(
      "Users3",                                           // Route name
      "Users/{controller}/{action}/{args}",                           // URL with parameters
      new
      {
        controller = "Home",
        action = "Default",
        objectid = UrlParameter.Optional
      },
       new[] { "AlneDex.Mvc.Community.Users.Controllers" }
      );
      route.DataTokens["area"] = "Users";

      route = routes.MapRoute(
       "Test1",                                           // Route name
       "Test/{controller}/{action}/{objectid}",                           // URL with parameters
       new
       {
         controller = "Home",
         action = "Default",
         objectid = UrlParameter.Optional
       },
          new[] { "AlneDex.Mvc.Community.Test.Controllers" }
      );
      route.DataTokens["area"] = "Test";

      route = routes.MapRoute(
     "Test2",                                           // Route name
     "Test/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "AlneDex.Mvc.Community.Test.Controllers" }
     );
      route.DataTokens["area"] = "Test";
      
      route = routes.MapRoute(
         "TSAProxy1",                                           // Route name
         "Tsaproxy/{controller}/{action}/{objectid}",                           // URL with parameters
         new
         {
           controller = "Home",
           action = "Default",
           objectid = UrlParameter.Optional
         },
            new[] { "AlneDex.Mvc.Community.Tsaproxy.Controllers" }
        );
      route.DataTokens["area"] = "Tsaproxy";

      route = routes.MapRoute(
     "TSAProxy2",                                           // Route name
     "Tsaproxy/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "AlneDex.Mvc.Community.Tsaproxy.Controllers" }
     );
      route.DataTokens["area"] = "Tsaproxy";

      route = routes.MapRoute(
         "Logging1",                                           // Route name
         "Logging/{controller}/{action}/{objectid}",                           // URL with parameters
         new
         {
           controller = "Home",
           action = "Default",
           objectid = UrlParameter.Optional
         },
            new[] { "Fenlalio.CommonLibrary.MvcBase.Logging.Controllers" }
        );
      route.DataTokens["area"] = "Logging";

      route = routes.MapRoute(
          "Documents1",                                           // Route name
          "Documents/{controller}/{action}/{objectid}",                           // URL with parameters
          new
          {
            controller = "Home",
            action = "Default",
            objectid = UrlParameter.Optional
          },
             new[] { "Fenlalio.CommonLibrary.MvcBase.Documents.Controllers" }
      );
      route.DataTokens["area"] = "Documents";

      route = routes.MapRoute(
     "Documents2",                                           // Route name
     "Documents/{controller}/{action}/{objectid}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "Fenlalio.CommonLibrary.MvcBase.Documents.Controllers" }
     );
      route.DataTokens["area"] = "Documents";

      route = routes.MapRoute(
     "Documents3",                                           // Route name
     "Documents/{controller}/{action}/{args}",                           // URL with parameters
     new
     {
       controller = "Home",
       action = "Default",
       objectid = UrlParameter.Optional
     },
      new[] { "Fenlalio.CommonLibrary.MvcBase.Documents.Controllers" }
     );
      route.DataTokens["area"] = "Documents";


      route = routes.MapRoute(
       "SimpleQuestionnaire1",                                           // Route name
       "SimpleQuestionnaire/{controller}/{action}/{objectid}",                           // URL with parameters
       new
       {
         controller = "Home",
         action = "Default",
         objectid = UrlParameter.Optional
       },
          new[] { "AlneDex.Mvc.Community.SimpleQuestionnaire.Controllers" }
      );
      route.DataTokens["area"] = "SimpleQuestionnaire";
      
      route = routes.MapRoute(
      "Directory1",                                           // Route name
      "Directory/{controller}/{action}/{objectid}",                           // URL with parameters
      new
      {
        controller = "Home",
        action = "Default",
        objectid = UrlParameter.Optional
      },
         new[] { "AlneDex.Mvc.Community.Directory.Controllers" }
     );
      route.DataTokens["area"] = "Directory";

      // Controller/Action/UI special
      routes.MapRoute(
        "Grid",                                           // Route name
        "{controller}/{action}/{gridname}/{gridaction}/{pagenumber}/{increment}",                           // URL with parameters
        new
        {
          controller = "Home",
          action = "Default",
          gridname = "Dummy",
          gridaction = "GO_TO_PAGE",
          pagenumber = UrlParameter.Optional
        }
      );

      // Grid, registered just above, needs all six segments because increment has no default. For
      // example, "/Orders/List/MyGrid/GO_TO_PAGE/3/1" binds pagenumber 3 and increment 1. Every
      // Tree parameter has a default, so a short URL such as "/Orders" that matched nothing
      // earlier lands here as action Default, treename "Dummy", treeaction "OPEN_NODE" and
      // argument "0".
      routes.MapRoute(
        "Tree",                                           // Route name
        "{controller}/{action}/{treename}/{treeaction}/{argument}",                           // URL with parameters
        new
        {
          controller = "Home",
          action = "Default",
          treename = "Dummy",
          treeaction = "OPEN_NODE",
          argument = "0"
        }
      );
    }

    /// <summary>
    /// Runs once per application domain, before the first request is handled.
    /// </summary>
    protected void Application_Start()
    {

      // Area registrations run before RegisterRoutes, so the routes they add are checked before
      // any route added below.
      AreaRegistration.RegisterAllAreas();
      RegisterRoutes(RouteTable.Routes);
      // Clearing the built-in engines leaves the theme view engine as the only view resolver.
      // Every view path must therefore be resolvable through it.
      ViewEngines.Engines.Clear();
      ViewEngines.Engines.Add(new FenlalioThemeViewEngine());

      LogHelper.Instance.Debug("Application Start");
      // Model storage is notified only after routing and view engines are in place.
      ServiceLocator.GetService<IModelStorage>().OnApplicationStart();
    }

    /// <summary>
    /// Fires when the application domain shuts down, letting model storage release
    /// application-level state.
    /// </summary>
    protected virtual void Application_End()
    {
      LogHelper.Instance.Debug("Application End");
      ServiceLocator.GetService<IModelStorage>().OnApplicationEnd();
    }
    /// <summary>
    /// Fires on the first request of a new session. It rebuilds the session's UserContext from
    /// scratch on every session start.
    /// </summary>
    protected void Session_Start(object sender, EventArgs e)
    {
      LogHelper.Instance.Debug("Session Start");

      // This read happens before the new context is stored. For a brand-new session the value is
      // normally absent, and the null-conditional then passes a null login GUID to OnSessionStart.
      UserContext sessionUserContext = (UserContext)Session["UserContext"];

      // Model storage is told about the session before the new context is built, using whatever
      // login GUID the session held at this point.
      ServiceLocator.GetService<IModelStorage>().OnSessionStart(sessionUserContext?.LoginGUID, Session.SessionID);

      // The constructor takes the client address, the session ID, the system user code for two
      // arguments and the system company code. Language, culture and skin values come from the
      // steps below.
      UserContext userContext = new UserContext(
        Request.UserHostAddress,
        Session.SessionID,
        CommonSettings.SystemUserCode,
        CommonSettings.SystemUserCode,
        CommonSettings.SystemCompanyCode);

      if (Request != null)
      {
        // An empty or missing SkinName keeps whatever skin the constructor set.
        if (!string.IsNullOrEmpty(Request.QueryString["SkinName"]))
        {
          userContext.LoginSkinCode = Request.QueryString["SkinName"];
        }

        // A query-string language sets both current and default language, and it stops the
        // browser-language lookup below from running.
        if (!string.IsNullOrEmpty(Request.QueryString["currentLanguage"]))
        {
          userContext.CurrentLanguage = Request.QueryString["currentLanguage"];
          userContext.DefaultLanguage = Request.QueryString["currentLanguage"];
        }

        if (!string.IsNullOrEmpty(Request.QueryString["currentCulture"]))
        {
          userContext.CultureCode = Request.QueryString["currentCulture"];
        }
      }

      //now check if we have a configuration key which we can read from the config file
      bool runTranslator = bool.Parse(ConfigurationManager.AppSettings["RunTranslator"]);
      // RunTranslator is read with bool.Parse just above, so a missing or non-boolean setting
      // throws and session start fails. The parsed flag is passed on to language loading and also
      // controls the browser-language step.
      TranslatorManager.LoadLanguages(runTranslator);

      if (runTranslator)
      {
        // pravime proverka dali browser-a izprashta infomracija za languid koeto se poziuva ot podderhanite ezici
        if (userContext.CurrentLanguage == null && Request != null)
        {

          // The browser lookup runs only when the translator is enabled and no language came from
          // the query string. With no allowed codes or no resolvable browser language, the
          // fallbacks further down apply.
          string[] allowedLanguageCodes = CommonCultureHelper.AllowedLanguageCodes;

          var browserLanguage = MvcCultureHelper.ResolveBrowserLanguage();

          if (allowedLanguageCodes != null && browserLanguage != null)
          {
            // The exact browser language name wins over its parent. For example, with allowed
            // codes {"de","en"}, a browser language "de-AT" is not listed, so the parent "de"
            // becomes the current and default language.
            if (allowedLanguageCodes.Contains(browserLanguage.Name))
            {
              userContext.CurrentLanguage = browserLanguage.Name;
              userContext.DefaultLanguage = browserLanguage.Name;


              // A culture taken from the query string is kept; only an empty culture takes the
              // browser language.
              if (string.IsNullOrEmpty(userContext.CultureCode))
              {
                userContext.CultureCode = browserLanguage.Name;
              }
            }
            else if (allowedLanguageCodes.Contains(browserLanguage.Parent.Name))
            {
              // The parent's name is used only when the full name was not allowed. An unmatched
              // browser language leaves the context unchanged.
              userContext.CurrentLanguage = browserLanguage.Parent.Name;
              userContext.DefaultLanguage = browserLanguage.Parent.Name;


              if (string.IsNullOrEmpty(userContext.CultureCode))
              {
                userContext.CultureCode = browserLanguage.Parent.Name;
              }
            }

          }
        }
      }
      
      // The master language setting is the final fallback for culture and current language.
      // DefaultLanguage gets no such fallback and keeps whatever the earlier steps left.
      if (string.IsNullOrEmpty(userContext.CultureCode))
      {
        userContext.CultureCode = ConfigurationManager.AppSettings["MasterLanguageCode"];
      }

      if(string.IsNullOrEmpty(userContext.CurrentLanguage))
        userContext.CurrentLanguage = ConfigurationManager.AppSettings["MasterLanguageCode"];
      

      // The company name is always overwritten with this fixed literal, regardless of the company
      // code passed to the constructor.
      userContext.CurrentCompanyName = "Fenlalio";
      // Records the skin chosen at session start, copied after any SkinName override.
      userContext.OriginalSkinCode = userContext.LoginSkinCode;
      // The context is stored only after it is fully built. Session_End later reads it from this
      // key.
      Session["UserContext"] = userContext;

    }

    /// <summary>
    /// Session end events are raised only for in-process session state. With other state modes this
    /// handler does not run.
    /// </summary>
    protected virtual void Session_End(object sender, EventArgs e)
    {
      LogHelper.Instance.Debug("Session End");


      // The context may be absent, and then a null login GUID is passed to OnSessionEnd.
      UserContext sessionUserContext = (UserContext)Session["UserContext"];
      ServiceLocator.GetService<IModelStorage>().OnSessionEnd(sessionUserContext?.LoginGUID, Session.SessionID);
    }

    /// <summary>
    /// Runs at the start of every request, before routing picks a controller.
    /// </summary>
    protected virtual void Application_BeginRequest(Object sender, EventArgs e)
    {
      LogHelper.Instance.Debug("Begin Request");

      // The two paths are compared case-insensitively. For an application at "/portal", a request
      // for "/PORTAL" redirects to "/PORTAL/". At the site root both paths are "/", which already
      // ends with a slash, so no redirect happens.
      if (string.Compare(this.Request.Path, this.Request.ApplicationPath, StringComparison.InvariantCultureIgnoreCase) == 0 &&
          !this.Request.Path.EndsWith("/"))
      {
        // This Redirect overload ends the response, so OnRequestStart below is not reached for the
        // redirected request.
        this.Response.Redirect(this.Request.Path + "/");
      }

      // Model storage is notified for each request that was not redirected above.
      ServiceLocator.GetService<IModelStorage>().OnRequestStart();
    }

  }
}
