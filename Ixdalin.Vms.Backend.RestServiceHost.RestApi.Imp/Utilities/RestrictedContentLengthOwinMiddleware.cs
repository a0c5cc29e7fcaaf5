namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Ixdalin.Foundation.Core;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
    using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling;
    using Microsoft.Owin;

    /// <summary>
    /// OWIN middleware for enforcing a maximum Content-Length of an HTTP request.
    /// </summary>
    internal class RestrictedContentLengthOwinMiddleware : OwinMiddleware
    {
        /// <summary>
        /// HTTP methods that are expected to carry content.
        /// </summary>
        private static readonly string[] MethodExpectsContent = { Consts.Http.POST, Consts.Http.PATCH, Consts.Http.PUT };

        /// <summary>
        /// Maximum allowed number of bytes.
        /// </summary>
        private readonly int maxContentLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestrictedContentLengthOwinMiddleware"/> class.
        /// </summary>
        /// <param name="next">Invoked on successful execution.</param>
        /// <param name="maxContentLength">Maximum allowed number of bytes.</param>
        public RestrictedContentLengthOwinMiddleware(OwinMiddleware next, int maxContentLength)
            : base(next)
        {
            this.maxContentLength = maxContentLength;
        }

        /// <inheritdoc />
        public override async Task Invoke(IOwinContext context)
        {
            // Every branch installs the read-limiting wrapper before the next middleware runs, so
            // each downstream reader of the body is capped. Size faults are thrown here as
            // ApiFaultException before the rest of the pipeline is invoked.
            var request = context.Request;
            if (IsChunkingEncoding(request))
            {
                // Chunked requests carry no Content-Length header, so the limit is enforced while reading the body.
                EnableMaxContentLengthCheck(context, IsMethodExpectingContent(context.Request) ? this.maxContentLength : 0);
            }
            else
            {
                // A declared length is checked twice: once up front against the configured
                // maximum, and again while the body is read.
                var contentLengthHeader = request.Headers[Consts.Http.ContentLength];
                if (contentLengthHeader != null)
                {
                    // TryParse rejects non-numeric values and values above int.MaxValue, such as
                    // "3000000000", so both end up as BadRequest.
                    if (!int.TryParse(contentLengthHeader, out var contentLength))
                    {
                        throw new ApiFaultException(Fault.Create(WellKnownFaults.BadRequest, "Config API is not able to parse Content-Length header."));
                    }

                    // A length equal to the maximum passes; only larger values fail.
                    EnforceContentLength(contentLength, this.maxContentLength);
                    // The read limit is the declared length, not the configured maximum. With a
                    // maximum of 1000 and Content-Length 10, sending 11 bytes faults on read.
                    EnableMaxContentLengthCheck(context, contentLength);
                }
                else
                {
                    // Scenario: lazily created PATCH, PUT, POST content will need a forced Content-Length value of zero
                    if (IsMethodExpectingContent(context.Request))
                    {
                        // POST, PATCH and PUT must send either Content-Length or chunked encoding;
                        // no other way to carry a body is accepted.
                        throw new ApiFaultException(Fault.Create("ContentLengthHeaderRequired", "Config API refuses to accept the request without a defined Content-Length."));
                    }

                    // Other methods without the header get a limit of zero, so any body byte read
                    // faults.
                    EnableMaxContentLengthCheck(context, 0);
                }
            }

            await Next.Invoke(context);
        }

        /// <summary>
        /// Force a maximum number of request bytes.
        /// </summary>
        /// <param name="actualBytes">Size of actual request in bytes.</param>
        /// <param name="maxBytes">Maximum size in bytes.</param>
        private static void EnforceContentLength(int actualBytes, int maxBytes)
        {
            // Equality is allowed: 100 bytes against a maximum of 100 passes, and 101 fails.
            if (actualBytes > maxBytes)
            {
                throw new ApiFaultException(Fault.Create(WellKnownFaults.RequestEntityTooLarge, $"The request's content length exceeds the maximum allowed size of {maxBytes} bytes."));
            }
        }

        /// <summary>
        /// Checks if the request contains Transfer Encoding header.
        /// </summary>
        /// <param name="request"> Owin request which holds the request headers.</param>
        /// <returns>Returns true when request headers contain Transfer Content encoding.</returns>
        internal static bool IsChunkingEncoding(IOwinRequest request)
        {
            // The whole header value must equal "chunked", ignoring case. A list of codings such
            // as "gzip, chunked" does not match.
            return Consts.Http.Chunked.Equals(request.Headers.Get(Consts.Http.TransferEncoding), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces the owin request body stream with a <see cref="MaxContentLengthStreamWrapper"/>.
        /// </summary>
        /// <param name="context">Owin context.</param>
        /// <param name="maxAllowedContentLength">Maximum allowed content length in bytes.</param>
        internal static void EnableMaxContentLengthCheck(IOwinContext context, int maxAllowedContentLength)
        {
            // Replacing the environment entry makes every later reader of the request body go
            // through the wrapper.
            context.Set(
                Consts.Owin.RequestBody,
                new MaxContentLengthStreamWrapper(context.Get<Stream>(Consts.Owin.RequestBody), maxAllowedContentLength));
        }

        /// <summary>
        /// Checks if the http request type needs Content-Length check.
        /// HTTP POST request body is not forced to have Content-Length header (use chunked request body).
        /// </summary>
        /// <param name="request"> Owin request which holds the HTTP method.</param>
        /// <returns>Returns true when server expects Content-Length header.</returns>
        internal static bool IsMethodExpectingContent(IOwinRequest request)
        {
            // The method comparison ignores case, so "post" counts as POST.
            return MethodExpectsContent.Any(x => x.Equals(request.Method, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Controls how many bytes can be read from it.
        /// Enforces a maximum length constraint on contained content.
        /// </summary>
        internal class MaxContentLengthStreamWrapper : Stream
        {
            /// <summary>
            /// Original stream object.
            /// </summary>
            private readonly Stream originalStream;

            /// <summary>
            /// Maximum allowed number of bytes to read.
            /// </summary>
            private readonly int maxBytesToRead;

            /// <summary>
            /// Number of bytes that we have read so far.
            /// </summary>
            private int bytesRead;

            /// <summary>
            /// Initializes a new instance of the <see cref="MaxContentLengthStreamWrapper"/> class.
            /// </summary>
            /// <param name="stream">Original stream to wrap.</param>
            /// <param name="maxBytesToRead">Maximum allowed number of bytes to read.</param>
            public MaxContentLengthStreamWrapper(Stream stream, int maxBytesToRead)
            {
                // A null stream is rejected at construction, so later members never see a null
                // inner stream.
                this.originalStream = stream ?? throw new ArgumentException("stream");
                this.maxBytesToRead = maxBytesToRead;
            }

            /// <inheritdoc />
            public override long Position
            {
                get => this.originalStream.Position;

                set => this.originalStream.Position = value;
            }

            /// <inheritdoc />
            public override long Length => this.originalStream.Length;

            /// <inheritdoc />
            public override bool CanWrite => this.originalStream.CanWrite;

            /// <inheritdoc />
            public override bool CanTimeout => this.originalStream.CanTimeout;

            /// <inheritdoc />
            public override bool CanSeek => this.originalStream.CanSeek;

            /// <inheritdoc />
            public override bool CanRead => this.originalStream.CanRead;

            /// <inheritdoc />
            public override int ReadTimeout
            {
                get => this.originalStream.ReadTimeout;

                set => this.originalStream.ReadTimeout = value;
            }

            /// <inheritdoc />
            public override int WriteTimeout
            {
                get => this.originalStream.WriteTimeout;

                set => this.originalStream.WriteTimeout = value;
            }

            /// <inheritdoc />
            public override int Read(byte[] buffer, int offset, int count)
            {
                // The request is trimmed before reading and the result counted after, so one call
                // never reads more than one byte over the limit.
                return this.EnforceMaximumBytesRead(
                           this.originalStream.Read(buffer, offset, this.AdjustBytesToRead(count)));
            }

            /// <inheritdoc />
            public override async Task<int> ReadAsync(
                byte[] buffer,
                int offset,
                int count,
                CancellationToken cancellationToken)
            {
                var moreBytes = await this.originalStream.ReadAsync(buffer, offset, this.AdjustBytesToRead(count), cancellationToken);
                return this.EnforceMaximumBytesRead(moreBytes);
            }

            /// <inheritdoc />
            public override IAsyncResult BeginRead(
                byte[] buffer,
                int offset,
                int count,
                AsyncCallback callback,
                object state)
            {
                // BeginRead only trims the count; the bytes are counted in EndRead.
                return this.originalStream.BeginRead(buffer, offset, this.AdjustBytesToRead(count), callback, state);
            }

            /// <inheritdoc />
            public override int EndRead(IAsyncResult asyncResult)
            {
                return this.EnforceMaximumBytesRead(this.originalStream.EndRead(asyncResult));
            }

            /// <inheritdoc />
            public override int ReadByte()
            {
                var value = this.originalStream.ReadByte();
                // End of stream (-1) is not counted as a byte.
                if (value >= 0)
                {
                    this.EnforceMaximumBytesRead(1);
                }

                return value;
            }

            /// <inheritdoc />
            public override Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
            {
                // The base implementation reads through the overridden ReadAsync, so CopyToAsync
                // is limited as well.
                return base.CopyToAsync(destination, bufferSize, cancellationToken);
            }

            /// <inheritdoc />
            public override void Flush()
            {
                this.originalStream.Flush();
            }

            /// <inheritdoc />
            public override Task FlushAsync(CancellationToken cancellationToken)
            {
                return this.originalStream.FlushAsync(cancellationToken);
            }

            /// <inheritdoc />
            public override long Seek(long offset, SeekOrigin origin)
            {
                return this.originalStream.Seek(offset, origin);
            }

            /// <inheritdoc />
            public override void SetLength(long value)
            {
                this.originalStream.SetLength(value);
            }

            /// <inheritdoc />
            public override void Write(byte[] buffer, int offset, int count)
            {
                this.originalStream.Write(buffer, offset, count);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // The wrapper owns the inner stream and disposes it with itself.
                if (disposing)
                {
                    this.originalStream.Dispose();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Increment total number of read bytes and check if this exceeds the maximum.
            /// </summary>
            /// <param name="moreBytes">Number of read bytes.</param>
            /// <returns>Original number of read bytes.</returns>
            private int EnforceMaximumBytesRead(int moreBytes)
            {
                // The count is updated before the check, so the fault is thrown after the
                // over-limit bytes are already in the caller's buffer.
                EnforceContentLength(this.bytesRead += moreBytes, this.maxBytesToRead);
                return moreBytes;
            }

            /// <summary>
            /// Calculate maximum number of bytes that can be read from original stream without exceeding maximume.
            /// </summary>
            /// <param name="count">Originally requested number of bytes to read.</param>
            /// <returns>Maximum number of bytes to read respecting the maximum constraint.</returns>
            private int AdjustBytesToRead(int count)
            {
                // One extra byte is allowed so that overflow becomes visible. With a maximum of
                // 100, 95 read and 4096 requested, it asks for 6; if 6 arrive the total is 101 and
                // the read faults. Once the limit is reached it still asks for 1, and an ended
                // stream returns 0 without faulting.
                return Math.Min(this.maxBytesToRead - this.bytesRead + 1, count);
            }
        }

        /// <summary>
        /// Constants.
        /// </summary>
        internal static class Consts
        {
            /// <summary>
            /// Constants for Owin context.
            /// </summary>
            public static class Owin
            {
                /// <summary>
                /// Used to store input stream in OWIN context.
                /// </summary>
                public const string RequestBody = "owin.RequestBody";
            }

            /// <summary>
            /// Constants for Http request.
            /// </summary>
            public static class Http
            {
                /// <summary>
                /// Used to extract the TransferEncoding from request header.
                /// </summary>
                public const string TransferEncoding = "Transfer-Encoding";

                /// <summary>
                /// Used to extract the Chunked from request header.
                /// </summary>
                public const string Chunked = "Chunked";

                /// <summary>
                /// Used to extract the ContentLength from request header.
                /// </summary>
                public const string ContentLength = "Content-Length";

                /// <summary>
                /// Used to extract the POST from request header.
                /// </summary>
                public const string POST = "POST";

                /// <summary>
                /// Used to extract the PATCH from request header.
                /// </summary>
                public const string PATCH = "PATCH";

                /// <summary>
                /// Used to extract the PUT from request header.
                /// </summary>
                public const string PUT = "PUT";
            }
        }
    }
}
