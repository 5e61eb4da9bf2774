/*
 * Tests the MVC side without a web server. HomeController is called directly, and
 * JsonErrorHandlingAttribute runs on an ExceptionContext built over minimal fake HTTP context,
 * request and response classes that override only the members these tests touch.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Scada.WebEngine.WebApplication;
using Scada.WebEngine.WebApplication.Controllers;
using Xunit;

namespace Scada.WebEngine.Tests
{
    public class WebApplicationTests
    {
        [Fact]
        public void HomeShowsNotLicensedAndLicenceActionsRedirectHome()
        {
            var controller = new HomeController();

            // With the licence client refusing every licence, Index must show the NotLicensed
            // view, and both licence actions must redirect back to Home/Index.
            Assert.Equal("NotLicensed", ((ViewResult)controller.Index()).ViewName);
            foreach (var result in new[] { controller.CheckLicense(), controller.RenewDemoPeriod() })
            {
                var redirect = (RedirectToRouteResult)result;
                Assert.Equal("Index", redirect.RouteValues["action"]);
                Assert.Equal("Home", redirect.RouteValues["controller"]);
            }
        }

        [Fact]
        public void JsonErrorHandlingAnswersAjaxRequestsWithJsonOnly()
        {
            // An Ajax request must be handled with status 500 and JSON data whose Message is the
            // exception's text; Message is read through reflection, so any data object with that
            // property passes.
            var ajax = Handle("XMLHttpRequest");
            Assert.True(ajax.ExceptionHandled);
            Assert.Equal(500, ajax.HttpContext.Response.StatusCode);
            var data = ((JsonResult)ajax.Result).Data;
            Assert.Equal("boom", data.GetType().GetProperty("Message").GetValue(data));

            // Without the header the exception must stay unhandled, and Result must remain the
            // EmptyResult that ExceptionContext starts with.
            var plain = Handle(null);
            Assert.False(plain.ExceptionHandled);
            Assert.IsType<EmptyResult>(plain.Result);
        }

        private static ExceptionContext Handle(string requestedWith)
        {
            var http = new FakeHttpContext();
            // A null value reads back as null, the same as a missing header.
            http.FakeRequest.FakeHeaders["X-Requested-With"] = requestedWith;
            var context = new ExceptionContext(new ControllerContext(http, new RouteData(), new HomeController()), new InvalidOperationException("boom"));
            new JsonErrorHandlingAttribute().OnException(context);
            return context;
        }

        private class FakeHttpContext : HttpContextBase
        {
            public readonly FakeRequest FakeRequest = new FakeRequest();
            private readonly FakeResponse _response = new FakeResponse();
            public override HttpRequestBase Request { get { return FakeRequest; } }
            public override HttpResponseBase Response { get { return _response; } }
            public override bool IsCustomErrorEnabled { get { return false; } }
        }

        private class FakeRequest : HttpRequestBase
        {
            public readonly NameValueCollection FakeHeaders = new NameValueCollection();
            public override NameValueCollection Headers { get { return FakeHeaders; } }
            /// <summary>
            /// The indexer serves the same header collection, so a check made through either the
            /// indexer or Headers sees the test's X-Requested-With value.
            /// </summary>
            public override string this[string key] { get { return FakeHeaders[key]; } }
        }

        private class FakeResponse : HttpResponseBase
        {
            public override int StatusCode { get; set; }
        }
    }
}
