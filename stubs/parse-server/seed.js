// Seed step for the Parse server stand-in (stubs/parse-server): creates rows with the master key.
//   node seed.js coupon CODE [extraPeriodDays=30] [active=true]   -> a Coupon_code row
//   node seed.js campaign TITLE URL                               -> an AppData row (daily campaign)
const [what, a, b, c] = process.argv.slice(2);
const rows = {
  coupon: () => ['Coupon_code', { codeValue: a, extraPeriod: Number(b || 30), active: c !== 'false' }],
  campaign: () => ['AppData', { dailyCampaignTitle: a, dailyCampaignURL: b }],
};
if (!rows[what] || !a || (what === 'campaign' && !b)) {
  console.error('usage: node seed.js coupon CODE [extraPeriod] [active] | node seed.js campaign TITLE URL');
  process.exit(2);
}
const [className, row] = rows[what]();
fetch('http://127.0.0.1:1337/parse/classes/' + className, {
  method: 'POST',
  headers: {
    'X-Parse-Application-Id': 'lorvetec-app',
    'X-Parse-Master-Key': process.env.PARSE_MASTER_KEY || 'lorvetec-master-key',
    'Content-Type': 'application/json',
  },
  body: JSON.stringify(row),
}).then(async (r) => {
  console.log(className + ' ' + r.status + ' ' + (await r.text()));
  process.exit(r.ok ? 0 : 1);
});
