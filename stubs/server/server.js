// Stand-in for the WordPress site and the plugin's PHP server (App/*.php), which are not part of
// this repository: a small Node http server on 127.0.0.1 that serves pages under /site/, the
// repository at the plugin folder, the page's npm libraries, and answers the App/*.php calls
// that the library makes, doing the real file work on a data folder outside git.
// Start: node stubs/server/server.js [port]   (or PORT=...; the data folder is SYTENEX_DATA or ./data)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const querystring = require('querystring');

const Repo = path.resolve(__dirname, '..', '..');
const PluginPath = '/site/wp-content/plugins/belrinia-sytenex/';
const Types = { '.html': 'text/html', '.js': 'application/javascript', '.css': 'text/css', '.json': 'application/json',
    '.png': 'image/png', '.gif': 'image/gif', '.jpg': 'image/jpeg', '.jpeg': 'image/jpeg', '.txt': 'text/plain' };
// The back-office scripts of two other plugins: stand-ins that define the globals Dirt checks.
const BackOffice = {
    '/wp-content/plugins/belrinia-dollops/BelriniaDollops.plugin.debug.js': 'BelriniaDollops',
    '/wp-content/plugins/belrinia-minions/BelriniaMinions.plugin.debug.js': 'BelriniaMinions'
};

function staticFile(urlPath) {
    let rel = null;
    if (urlPath.startsWith(PluginPath)) rel = urlPath.slice(PluginPath.length);
    else if (urlPath.startsWith('/site/')) rel = urlPath.slice('/site/'.length);
    else if (urlPath.startsWith('/node_modules/')) rel = urlPath.slice(1);
    if (rel === null) return null;
    const file = path.resolve(Repo, decodeURIComponent(rel));
    return file.startsWith(Repo + path.sep) ? file : null;
}

function makeApp(dataDir) {
    const inData = p => {
        const file = path.resolve(dataDir, String(p || '').replace(/^.*\/App\//, '').replace(/^\/+/, ''));
        if (file !== dataDir && !file.startsWith(dataDir + path.sep)) throw new Error('path outside the data folder');
        return file;
    };
    const filePath = q => path.join(inData(q.path || '.'), String(q.file || ''));
    const mtime = f => Math.floor(fs.statSync(f).mtimeMs);
    const isTrue = v => v === true || v === 'true' || v === '1';
    const write = (file, text, q, append) => {
        const dir = path.dirname(file);
        if (!fs.existsSync(dir)) {
            if (!isTrue(q.createPath)) return { result: false, msg: 'no such path' };
            fs.mkdirSync(dir, { recursive: true });
        }
        if (!fs.existsSync(file) && !isTrue(q.createFile)) return { result: false, msg: 'no such file' };
        if (append) fs.appendFileSync(file, text); else fs.writeFileSync(file, text);
        return { result: true, lastChanged: mtime(file) };
    };
    const content = q => q.content64 != null ? Buffer.from(String(q.content64), 'base64') : String(q.content || '');
    return {
        'file.get': q => {
            const f = filePath(q);
            if (!fs.existsSync(f)) return { result: true, exists: false, content: '', lastChanged: 0 };
            return { result: true, exists: true, content: fs.readFileSync(f, 'utf8'), lastChanged: mtime(f) };
        },
        'file.put': q => {
            const f = filePath(q);
            const prior = Number(q.priorTime) || 0;
            if (fs.existsSync(f)) {
                if (!isTrue(q.forceSave) && prior !== 0 && mtime(f) > prior)
                    return { result: false, fileNewer: true, lastChanged: mtime(f) };
                if (isTrue(q.createBackup) && q.backupName) fs.copyFileSync(f, path.join(path.dirname(f), path.basename(String(q.backupName))));
            }
            return write(f, content(q), q, false);
        },
        'file.app': q => write(filePath(q), content(q), q, true),
        'file.del': q => {
            const f = filePath(q);
            if (!q.file) {
                if (!fs.existsSync(f)) return { result: false, msg: 'no such folder' };
                if (isTrue(q.rmDir)) fs.rmSync(f, { recursive: true });
                else for (const e of fs.readdirSync(f)) fs.rmSync(path.join(f, e), { recursive: true });
                return { result: true };
            }
            if (!fs.existsSync(f)) return { result: false, msg: 'no such file' };
            fs.rmSync(f);
            return { result: true };
        },
        'file.dir': q => {
            const d = inData(q.path || '.');
            if (!fs.existsSync(d)) return { result: false, dirpath: q.path, dirs: [], files: [], dircnt: 0, filecnt: 0, sizes: [], imgsizes: [] };
            const entries = fs.readdirSync(d, { withFileTypes: true }).sort((a, b) => a.name < b.name ? -1 : 1);
            const files = entries.filter(e => e.isFile()).map(e => e.name);
            const dirs = entries.filter(e => e.isDirectory()).map(e => e.name);
            return { result: true, dirpath: q.path, dirs, files, dircnt: dirs.length, filecnt: files.length,
                sizes: files.map(n => fs.statSync(path.join(d, n)).size), imgsizes: [] };
        },
        'file.exists': q => ({ result: fs.existsSync(inData(q.file)) }),
        'file.getimg': q => {
            const req = JSON.parse(q.Data || '{}');
            const f = staticFile(new URL(String(req.url), 'http://127.0.0.1/').pathname);
            if (!f || !fs.existsSync(f)) return { result: false, error: 'no such image', url: req.url };
            const bytes = fs.readFileSync(f);
            const type = Types[path.extname(f).toLowerCase()] || req.type || 'image/jpeg';
            return { result: true, url: req.url, size: bytes.length, image: 'data:' + type + ';base64,' + bytes.toString('base64') };
        },
        'sendmail': q => {
            const box = path.join(dataDir, 'outbox');
            fs.mkdirSync(box, { recursive: true });
            const name = Date.now() + '-' + Math.floor(Math.random() * 1e6) + '.json';
            fs.writeFileSync(path.join(box, name), q.Data || '{}');
            return { result: true, file: name };
        }
    };
}

function start(port, dataDir, host) {
    dataDir = path.resolve(dataDir || process.env.SYTENEX_DATA || path.join(Repo, 'data'));
    fs.mkdirSync(dataDir, { recursive: true });
    const app = makeApp(dataDir);
    const server = http.createServer((req, res) => {
        let body = '';
        req.on('data', c => { body += c; });
        req.on('end', () => {
            const url = new URL(req.url, 'http://127.0.0.1/');
            // ?delay=ms answers late, as a slow network or server would.
            const send = (code, type, text) => setTimeout(() => {
                res.writeHead(code, { 'Content-Type': type, 'Cache-Control': 'no-store' });
                res.end(text);
            }, Number(url.searchParams.get('delay')) || 0);
            const php = /\/App\/([\w.]+)\.php$/i.exec(url.pathname);
            if (php && app[php[1]]) {
                const q = Object.assign(querystring.parse(url.search.slice(1)), querystring.parse(body));
                let answer;
                try { answer = app[php[1]](q); } catch (e) { return send(500, 'text/plain', String(e.message)); }
                const json = JSON.stringify(answer);
                return q.callback ? send(200, 'application/javascript', `${q.callback}(${json});`) : send(200, 'application/json', json);
            }
            if (BackOffice[url.pathname])
                return send(200, 'application/javascript', `window.${BackOffice[url.pathname]} = { standIn: true };`);
            const file = staticFile(url.pathname);
            if (!file || !fs.existsSync(file) || !fs.statSync(file).isFile()) return send(404, 'text/plain', 'not found');
            send(200, Types[path.extname(file).toLowerCase()] || 'application/octet-stream', fs.readFileSync(file));
        });
    });
    return new Promise(resolve => server.listen(port, host || '127.0.0.1', () => resolve(server)));
}

module.exports = { start };

if (require.main === module) {
    start(Number(process.argv[2] || process.env.PORT || 8080)).then(server => {
        console.log(`Sytenex example: http://127.0.0.1:${server.address().port}/site/example/index.html`);
    });
}
