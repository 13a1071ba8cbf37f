/*
 * Plain data holder with no logic. Flags stays a raw string while Period is an integer, and every
 * other field is text.
 */
using System;

namespace ObriMex.Models
{
    public class QrParseResult
    {
        public string Secret { get; set; }
        public string Display { get; set; }
        public string EnrolUrl { get; set; }
        public string User { get; set; }
        public string Flags { get; set; }
        public int Period { get; set; }
        public string Issuer { get; set; }
    }
}
