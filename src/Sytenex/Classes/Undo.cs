/*
 * Keeps a ring of undo snapshots for each dbKey in session storage. Each snapshot sits under
 * "UndoBuffer.<dbKey>.<slot>", in slots 0 through _max. The ring positions are stored separately
 * under the "#idxs" key: _st is the newest written slot and _at is the current slot. Every public
 * call first loads that key's positions into the shared static fields, so the fields hold only the
 * state of the key most recently loaded. Start seeds a ring once per session, Save drops entries
 * past the current slot and then writes a new one, and Prior and Next step through it. HasPrior
 * and HasNext probe one step and then restore the position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using Sytenex.Classes;

namespace Sytenex.Classes
{
    [IgnoreNamespace]
    public static class Undo
    {
        static string Key(string dbKey, int idx) { return "UndoBuffer." + dbKey + "." + idx; }
        static string IdxKey(string dbKey) { return "UndoBuffer." + dbKey + "#idxs"; }
        static void LoadIndexes(string dbKey)
        {
            var idxs = ((Dictionary<string, int>)(Dictionary)Storage.GetSession(IdxKey(dbKey)));
            if (Script.IsValue(idxs)) { _st = idxs["_st"]; _at = idxs["_at"]; _max = idxs["_max"]; }
            else   { _st = _at = 0; _max = Max;  }            
        }

        static void SaveIndexes(string dbKey) {  Storage.SetSession(IdxKey(dbKey), new Dictionary("_st", _st, "_at", _at, "_max", _max)); }

        public static object Prior(string dbKey) {
            LoadIndexes(dbKey);
            _was = _at;
            // Steps back with wraparound; for example, slot 0 moves to slot _max (10).
            _at = _at <= 0 ? _max : _at - 1;
            // Landing on the newest slot means the whole ring has been walked back, so there is no
            // older entry.
            if (_at == _st) { _at = _was; return null; }
            var key = Key(dbKey, _at);
            var obj = Storage.GetSession(key);
            // An empty slot, never written or already purged, marks the end of history; the
            // position is restored.
            if (!Script.IsValue(obj)) { _at = _was; return null; }
            SaveIndexes(dbKey);
            return obj;
        }        
        public static object Next(string dbKey) {
            LoadIndexes(dbKey);
            _was = _at;
            // At the newest snapshot there is nothing to redo.
            if (_at == _st) { _at = _was; return null; }
            _at = _at >= _max ? 0 : _at + 1;
            var key = Key(dbKey, _at);
            var obj = Storage.GetSession(key);
            if (!Script.IsValue(obj)) { _at = _was; return null; }
            SaveIndexes(dbKey);
            return obj;
        }
        
        public static void Save(object buff, string dbKey)
        {
            LoadIndexes(dbKey);
            // Purge deletes every slot after _at up to _st. With _at=1 and _st=2, slot 2 is
            // removed and both return to 1, and SaveThis then overwrites slot 2.
            Purge(dbKey);
            SaveThis(buff, dbKey);
        }

        public static void Start(object buff, string dbKey)
        {
            // Runs only when this key has no stored positions this session, so existing history is
            // kept.
            if (!Script.IsValue(Storage.GetSession(IdxKey(dbKey)))) { Clear(dbKey); SaveThis(buff, dbKey); }
        }

        static void SaveThis(object buff, string dbKey)
        {
            // The next slot wraps from _max to 0. Once the ring is full this overwrites the oldest
            // snapshot.
            var next = _at >= _max ? 0 : _at + 1;
            _st = next; _at = next;
            var key = Key(dbKey, _at);
            Storage.SetSession(key, buff);
            SaveIndexes(dbKey);
        }

        public static bool HasPrior(string dbKey) { return Has(Prior(dbKey), dbKey); }
        public static bool HasNext(string dbKey) { return Has(Next(dbKey), dbKey); }

        /// <summary>
        /// Prior and Next may have saved a moved position; restoring _was and saving again keeps
        /// the probe from changing the position.
        /// </summary>
        static bool Has(object tst, string dbKey) { _at = _was; SaveIndexes(dbKey); return Script.IsValue(tst); }

        static void Purge(string dbKey) // clear out of use buffers
        {
            _was = _at;
            while (!(_at == _st)) {
                _at = (_at >= _max) ? 0 : _at + 1;
                var key = Key(dbKey, _at);            
                // If RemoveItem throws, the entry is blanked instead.
                try { Window.SessionStorage.RemoveItem(key); } catch { Window.SessionStorage[key] = ""; }
            }
            _at = _st = _was;
        }

        static void Clear(string dbKey) { ClearFor("UndoBuffer." + dbKey + "."); }
        public static void ClearAll() { ClearFor("UndoBuffer."); }
        static void ClearFor(string key)
        {
            _st = _at = 0; _max = Max;
            var keys = new List<string>();
            // Matching keys are collected first so that removals do not disturb the index-based
            // scan of sessionStorage.
            for (int i = 0; i < Window.SessionStorage.Length; i++)
                if (Window.SessionStorage.GetKey(i).Substr(0, key.Length) == key) keys.Add(Window.SessionStorage.GetKey(i));
            foreach (var k in keys) {
                try { Window.SessionStorage.RemoveItem(k); } catch { Window.SessionStorage[k] = ""; }
            }
        }
        
        const int Max = 10;

        public const bool BypassUndo = true;
        public const bool AllowUndo = false;

        static int _st; // start idx
        static int _at; // idx positioned at
        /// <summary>
        /// Position before a move, so that a failed step or a probe can put _at back.
        /// </summary>
        static int _was;
        static int _max;
    }
}
