// Stand-in for the app's hosted Parse server (back4app-style hosting): the real npm parse-server,
// run on this machine with the keys of src/Constants.cs, on the PostgreSQL that stubs/services starts.
const { ParseServer } = require('parse-server');
const Parse = require('parse/node'); // installed with parse-server

// Analytics: each tracked event (POST /parse/events/<name>) becomes one stdout line.
const analyticsAdapter = {
  appOpened(parameters) {
    console.log('ANALYTICS: AppOpened ' + JSON.stringify(parameters.dimensions || {}));
    return Promise.resolve({});
  },
  trackEvent(eventName, parameters) {
    console.log('ANALYTICS: ' + eventName + ' ' + JSON.stringify(parameters.dimensions || {}));
    return Promise.resolve({});
  },
};

// Facebook login: the Facebook stand-in's token for account <id> is "fbtest-token-<id>".
const facebookAuth = {
  validateAppId() {
    return Promise.resolve();
  },
  validateAuthData(authData) {
    if (authData && authData.id && authData.access_token === 'fbtest-token-' + authData.id) {
      return Promise.resolve();
    }
    return Promise.reject(new Parse.Error(Parse.Error.OBJECT_NOT_FOUND, 'Facebook auth is invalid for this user.'));
  },
};

ParseServer.startApp({
  appId: 'lorvetec-app',
  restAPIKey: 'lorvetec-rest-key',
  dotNetKey: 'lorvetec-dotnet-key',
  masterKey: process.env.PARSE_MASTER_KEY || 'lorvetec-master-key',
  databaseURI: process.env.PARSE_DATABASE_URI || 'postgres://postgres@127.0.0.1:5433/parse',
  serverURL: 'http://127.0.0.1:1337/parse',
  host: '127.0.0.1',
  port: 1337,
  mountPath: '/parse',
  allowClientClassCreation: true,
  // Users readable by all, as on the hosted Parse the app was written for: sign-up looks the
  // username up first.
  enforcePrivateUsers: false,
  logsFolder: process.env.PARSE_LOGS || require('path').join(__dirname, '..', '..', '.data', 'parse-logs'),
  analyticsAdapter,
  auth: { facebook: { module: facebookAuth } },
}).then(() => console.log('parse-server running on http://127.0.0.1:1337/parse'), (e) => {
  console.error(e);
  process.exit(1);
});
