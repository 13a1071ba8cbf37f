/*
 * Holds the fields parsed from a KEY:value response body.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ObriMex.Models
{
    public class ApiResponseBody
    {
        private string _message;

        public string Version { get; set; }

        public string Result { get; set; }

        public List<string> Resources { get; set; }

        public string Challenge { get; set; }

        public string Message
        {
            get { return _message; }
            // The value is URL-decoded on assignment, so an assigned "a+b%21" reads back as "a
            // b!".
            set { _message = WebUtility.UrlDecode(value); }
        }
    }
}
