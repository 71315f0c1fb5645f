// Starts s3rver (npm) as the S3 stand-in, with one adapter in front of it: the AWS SDK sends
// object bodies in the aws-chunked encoding (SigV4 streaming), which s3rver 3 would store as they
// come, chunk headers included. The adapter decodes such a body to the plain object before
// s3rver stores it. It is served over TLS and answers a host <bucket>.localhost from that bucket
// (virtual-hosted style, as the stored files' URLs are built) beside the SDK's path-style requests.
// Arguments: directory, port, bucket, TLS key file, TLS certificate file.
const fs = require('fs');
const { Transform } = require('stream');
const S3rver = require('s3rver');

const [directory, port, bucket, keyFile, certFile] = process.argv.slice(2);

function awsChunkedDecoder() {
  let buffer = Buffer.alloc(0);
  let remaining = 0;
  let done = false;
  return new Transform({
    transform(chunk, encoding, callback) {
      buffer = Buffer.concat([buffer, chunk]);
      while (!done) {
        if (remaining > 0) {
          const take = Math.min(remaining, buffer.length);
          if (take === 0) break;
          this.push(buffer.subarray(0, take));
          buffer = buffer.subarray(take);
          remaining -= take;
          if (remaining > 0) break;
        }
        const end = buffer.indexOf('\r\n');
        if (end < 0) break;
        const line = buffer.subarray(0, end).toString();
        buffer = buffer.subarray(end + 2);
        if (line === '') continue; // the line break after a chunk's data
        remaining = parseInt(line.split(';')[0], 16);
        done = remaining === 0;
      }
      callback();
    },
  });
}

const server = new S3rver({ directory, port: Number(port), address: '127.0.0.1', silent: true,
  vhostBuckets: false, configureBuckets: [{ name: bucket }],
  key: fs.readFileSync(keyFile), cert: fs.readFileSync(certFile) });

server.middleware.unshift((ctx, next) => {
  const [, vhostBucket] = /^(.+)\.localhost$/.exec(ctx.hostname) || [];
  if (vhostBucket) ctx.path = `/${vhostBucket}${ctx.path}`;
  const headers = ctx.req.headers;
  if ((headers['content-encoding'] || '').includes('aws-chunked')) {
    const decoded = ctx.req.pipe(awsChunkedDecoder());
    headers['content-length'] = headers['x-amz-decoded-content-length'];
    headers['content-encoding'] = headers['content-encoding'].replace(/aws-chunked,?/, '');
    if (!headers['content-encoding']) delete headers['content-encoding'];
    ctx.req = decoded; // read by s3rver's PUT handler; ctx.request keeps the original for url and headers
  }
  return next();
});

server.run();
