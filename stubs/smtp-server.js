// Stand-in SMTP server for the report mails, on this machine in place of the mail provider. It
// offers STARTTLS with the certificate of the run, accepts only the configured login after TLS,
// and writes each message it receives to the mail folder as an .eml file for the tests to read.
const fs = require('fs');
const path = require('path');
const { SMTPServer } = require('smtp-server');

const [port, mailDir, keyFile, certFile, user, password] = process.argv.slice(2);
fs.mkdirSync(mailDir, { recursive: true });

new SMTPServer({
  key: fs.readFileSync(keyFile),
  cert: fs.readFileSync(certFile),
  authMethods: ['PLAIN', 'LOGIN'],
  onAuth(auth, session, callback) {
    if (auth.username === user && auth.password === password) return callback(null, { user });
    callback(new Error('Invalid username or password'));
  },
  onData(stream, session, callback) {
    const chunks = [];
    stream.on('data', chunk => chunks.push(chunk));
    stream.on('end', () => {
      fs.writeFileSync(path.join(mailDir, `${Date.now()}-${session.id}.eml`), Buffer.concat(chunks));
      callback();
    });
  },
}).listen(Number(port), '127.0.0.1');
