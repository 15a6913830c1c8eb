// Test runner: starts the server stand-in on 127.0.0.1 with a fresh data folder, opens the test
// page in Debian's Chromium through playwright-core, prints each QUnit test with its failing
// assertions, and ends with "N passed, N failed". Exits 1 when a test fails or none ran.
'use strict';
const fs = require('fs');
const os = require('os');
const path = require('path');
const { chromium } = require('playwright-core');
const { start } = require('../stubs/server/server.js');
const graph = require('../stubs/facebook/graph.js');

(async () => {
    const dataDir = fs.mkdtempSync(path.join(os.tmpdir(), 'sytenex-data-'));
    process.env.SYTENEX_DATA = dataDir;
    const server = await start(0, dataDir);
    const base = `http://127.0.0.1:${server.address().port}`;
    const browser = await chromium.launch({ executablePath: '/usr/bin/chromium',
        args: ['--headless', '--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update',
            '--disable-sync', '--no-first-run', '--disable-quic'] });
    const page = await browser.newPage();
    // The Facebook SDK and graph are sign-in services: their stand-ins in stubs/facebook answer here.
    await page.route('**/connect.facebook.net/**', route => route.fulfill({ path: path.join(__dirname, '..', 'stubs', 'facebook', 'sdk.js'), contentType: 'application/javascript' }));
    await page.route('https://graph.facebook.com/**', route => {
        const answer = graph(route.request().url());
        route.fulfill({ status: 200, contentType: answer.type, body: answer.body });
    });
    let passed = 0, failed = 0;
    const finished = new Promise(resolve => {
        page.exposeFunction('__testDone', t => {
            if (t.failed > 0 || t.status === 'failed') failed++; else passed++;
            console.log(`${t.failed > 0 ? 'FAIL' : 'ok  '} ${t.module}: ${t.name}`);
            for (const a of t.errors) console.log(`       ${a}`);
        });
        page.exposeFunction('__runDone', resolve);
    });
    await page.addInitScript(() => {
        window.addEventListener('DOMContentLoaded', () => {
            if (window !== window.top) return;
            const errors = [];
            QUnit.config.testTimeout = 20000;
            QUnit.log(d => { if (!d.result) errors.push(`${d.message || ''}${'expected' in d ? ` (expected ${JSON.stringify(d.expected)}, got ${JSON.stringify(d.actual)})` : ''}${d.source ? '\n         ' + d.source.split('\n')[0] : ''}`); });
            QUnit.testDone(d => { window.__testDone({ module: d.module, name: d.name, failed: d.failed, errors: errors.splice(0) }); });
            QUnit.done(() => window.__runDone());
        });
    });
    page.on('pageerror', e => console.log(`page error: ${e.message}`));
    await page.goto(`${base}/site/test/index.html`);
    const timeout = new Promise(resolve => setTimeout(() => { console.log('timed out'); resolve(); }, 10 * 60 * 1000));
    await Promise.race([finished, timeout]);
    await browser.close();
    server.close();
    fs.rmSync(dataDir, { recursive: true, force: true });
    console.log(`${passed} passed, ${failed} failed`);
    process.exit(failed > 0 || passed === 0 ? 1 : 0);
})().catch(e => { console.error(e); console.log('0 passed, 1 failed'); process.exit(1); });
