using System;
using System.Text;

namespace Ixdalin.Foundation.Akka.Utilities
{
    public static class ActorHelper
    {
        /// <summary>The path of a top-level actor created with <c>ActorOf(props, name)</c>.</summary>
        public static string ToUserActorPath(string actorName) => "/user/" + actorName;

        /// <summary>
        /// Makes any text usable as (part of) an actor name: characters that actor names do not allow are
        /// written as <c>%XX</c> of their UTF-8 bytes, so different texts give different names.
        /// </summary>
        public static string ToActorNameFormat(this string text)
        {
            const string allowed = "-_.*$+:@&=,!~';()";
            var builder = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(text ?? throw new ArgumentNullException(nameof(text))))
            {
                var c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || (allowed.IndexOf(c) >= 0 && !(builder.Length == 0 && c == '$'))))
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2"));
                }
            }

            return builder.ToString();
        }
    }
}
