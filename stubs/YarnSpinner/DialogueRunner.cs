// Stand-in for Yarn Spinner (Yarn.Unity.DialogueRunner): runs a small Yarn subset that the host gives as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    /// <summary>
    /// Subset: title:, ---, ===; "Name: text #tag"; "-> text [&lt;&lt;if true|false|Func()&gt;&gt;]" with
    /// indented bodies; &lt;&lt;jump Node&gt;&gt;, &lt;&lt;stop&gt;&gt;, &lt;&lt;command args&gt;&gt;, {Func(args)}.
    /// </summary>
    public class DialogueRunner : MonoBehaviour
    {
        public DialogueViewBase[] dialogueViews = new DialogueViewBase[0];
        public UnityEvent onDialogueStart = new UnityEvent();
        public UnityEvent onDialogueComplete = new UnityEvent();
        public bool IsDialogueRunning { get; private set; }

        class Stmt
        {
            public string Text, Cond;
            public List<Stmt> Body, Options;
        }

        class Frame
        {
            public List<Stmt> Block;
            public int Index;
        }

        enum Phase { None, Line, Dismiss, Options }

        Dictionary<string, List<Stmt>> nodes = new();
        List<Frame> frames = new();
        Phase phase;
        int run, lineId;
        bool dispatching;
        LocalizedLine line;
        HashSet<DialogueViewBase> pending = new();
        Coroutine waiting;
        static Dictionary<string, MethodInfo> commands, functions;

        IEnumerable<DialogueViewBase> Views => dialogueViews.Where(v => v != null).ToList();

        /// <summary>
        /// Yarn Spinner loads compiled scripts from a YarnProject; this stub instead parses raw
        /// Yarn text, and SetScript drops every node loaded before.
        /// </summary>
        public void SetScript(string text)
        {
            nodes.Clear();
            AddScript(text);
        }

        public void AddScript(string text)
        {
            var lines = text.Replace("\r", "").Split('\n');
            string title = null;
            for (int i = 0; i < lines.Length; i++)
            {
                var t = lines[i].Trim();
                if (t.StartsWith("title:")) title = t.Substring(6).Trim();
                if (t != "---") continue;
                var body = new List<string>();
                for (i++; i < lines.Length && lines[i].Trim() != "==="; i++)
                {
                    var l = lines[i].Trim();
                    if (l.Length > 0 && !l.StartsWith("//")) body.Add(lines[i].Replace("\t", "    "));
                }
                int j = 0;
                nodes[title] = Parse(body, ref j, 0);
            }
        }

        static int Indent(string l) => l.Length - l.TrimStart().Length;

        static List<Stmt> Parse(List<string> lines, ref int i, int indent)
        {
            var block = new List<Stmt>();
            while (i < lines.Count && Indent(lines[i]) >= indent)
            {
                int ind = Indent(lines[i]);
                if (!lines[i].Trim().StartsWith("->"))
                {
                    block.Add(new Stmt { Text = lines[i++].Trim() });
                    continue;
                }
                var group = new Stmt { Options = new List<Stmt>() };
                while (i < lines.Count && Indent(lines[i]) == ind && lines[i].Trim().StartsWith("->"))
                {
                    var o = new Stmt { Text = lines[i++].Trim().Substring(2).Trim() };
                    var m = Regex.Match(o.Text, @"<<if (.+?)>>");
                    if (m.Success)
                    {
                        o.Cond = m.Groups[1].Value.Trim();
                        o.Text = o.Text.Remove(m.Index, m.Length).Trim();
                    }
                    o.Body = Parse(lines, ref i, ind + 1);
                    group.Options.Add(o);
                }
                block.Add(group);
            }
            return block;
        }

        public bool NodeExists(string node) => node != null && nodes.ContainsKey(node);

        public void StartDialogue(string node)
        {
            if (!NodeExists(node))
            {
                Debug.LogError("No node named " + node);
                return;
            }
            run++;
            IsDialogueRunning = true;
            phase = Phase.None;
            frames.Clear();
            frames.Add(new Frame { Block = nodes[node] });
            foreach (var v in Views)
            {
                v.requestInterrupt = Interrupt;
                v.DialogueStarted();
            }
            onDialogueStart.Invoke();
            Continue();
        }

        /// <summary>Ends the running dialogue as its end would: DialogueComplete, then onDialogueComplete.</summary>
        public void Stop()
        {
            StopCoroutine(waiting);
            waiting = null;
            if (IsDialogueRunning) End();
        }

        void End()
        {
            run++;
            IsDialogueRunning = false;
            phase = Phase.None;
            frames.Clear();
            foreach (var v in Views) v.DialogueComplete();
            onDialogueComplete.Invoke();
        }

        void Continue()
        {
            int r = run;
            while (IsDialogueRunning && r == run)
            {
                if (frames.Count == 0)
                {
                    End();
                    return;
                }
                var f = frames[frames.Count - 1];
                if (f.Index >= f.Block.Count)
                {
                    frames.RemoveAt(frames.Count - 1);
                    continue;
                }
                var s = f.Block[f.Index++];
                if (s.Options != null)
                {
                    RunOptions(s.Options);
                    return;
                }
                if (!s.Text.StartsWith("<<"))
                {
                    line = MakeLine(s.Text);
                    lineId++;
                    Send(Phase.Line, (v, done) =>
                    {
                        v.requestInterrupt = Interrupt;
                        v.RunLine(line, done);
                    }, Views);
                    return;
                }
                if (RunCommand(s.Text.Substring(2, s.Text.Length - 4).Trim())) return;
            }
        }

        /// <summary>When every view has called back, the line moves on.</summary>
        void Send(Phase p, Action<DialogueViewBase, Action> call, IEnumerable<DialogueViewBase> views)
        {
            int id = lineId;
            phase = p;
            pending = new HashSet<DialogueViewBase>(views);
            dispatching = true;
            foreach (var v in pending.ToList()) call(v, () => Mark(v, id, p));
            dispatching = false;
            Mark(null, id, p);
        }

        void Mark(DialogueViewBase v, int id, Phase p)
        {
            if (id != lineId || phase != p) return;
            if (v != null) pending.Remove(v);
            if (dispatching || pending.Count > 0) return;
            if (p == Phase.Line)
            {
                Send(Phase.Dismiss, (x, done) => x.DismissLine(done), Views);
                return;
            }
            phase = Phase.None;
            StartCoroutine(Next(run));
        }

        void Interrupt()
        {
            if (phase == Phase.Line && !dispatching)
                Send(Phase.Line, (v, done) => v.InterruptLine(line, done), pending.ToList());
        }

        IEnumerator Next(int r)
        {
            yield return null;
            if (r == run) Continue();
        }

        IEnumerator Wait(IEnumerator e, int r)
        {
            yield return e;
            waiting = null;
            if (r == run) Continue();
        }

        void RunOptions(List<Stmt> opts)
        {
            int id = ++lineId;
            phase = Phase.Options;
            // A condition here can only be true, false or one function call, and anything else,
            // such as a $variable, counts as false, whereas Yarn Spinner evaluates full
            // expressions with variables.
            var arr = opts.Select((o, i) => new DialogueOption
            {
                DialogueOptionID = i,
                Line = MakeLine(o.Text),
                IsAvailable = o.Cond == null || IsTrue(Eval(o.Cond)),
            }).ToArray();
            foreach (var v in Views)
            {
                v.RunOptions(arr, i =>
                {
                    if (id != lineId || phase != Phase.Options || i < 0 || i >= opts.Count) return;
                    phase = Phase.None;
                    frames.Add(new Frame { Block = opts[i].Body });
                    Continue();
                });
            }
        }

        /// <summary>Runs one command; true when the dialogue must wait (a coroutine, or the end).</summary>
        bool RunCommand(string cmd)
        {
            // Only stop and jump are built in here, with no wait as Yarn Spinner has, and commands
            // must be static methods, while Yarn Spinner also binds [YarnCommand] instance methods
            // to a named game object.
            var args = Regex.Matches(cmd, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
            if (args[0] == "stop")
            {
                End();
                return true;
            }
            if (args[0] == "jump")
            {
                if (!NodeExists(args[1]))
                {
                    Debug.LogError("No node named " + args[1]);
                    End();
                    return true;
                }
                frames.Clear();
                frames.Add(new Frame { Block = nodes[args[1]] });
                return false;
            }
            var mi = Find(args[0], false);
            if (mi == null)
            {
                Debug.LogWarning("No command named " + args[0]);
                return false;
            }
            if (Call(mi, args.Skip(1).ToArray()) is IEnumerator e)
            {
                waiting = StartCoroutine(Wait(e, run));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only {Func(args)} is substituted and markup such as [b] stays in the text, unlike Yarn
        /// Spinner, which inserts {$variable} values and parses markup out into attributes.
        /// </summary>
        static LocalizedLine MakeLine(string raw)
        {
            raw = Regex.Replace(raw, @"\{(\w+\(.*?\))\}", m => System.Convert.ToString(Eval(m.Groups[1].Value), CultureInfo.InvariantCulture));
            var text = raw;
            var tags = new string[0];
            var h = Regex.Match(raw, @"\s#");
            if (h.Success)
            {
                text = raw.Substring(0, h.Index).Trim();
                tags = raw.Substring(h.Index).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(t => t.TrimStart('#')).ToArray();
            }
            int c = text.IndexOf(':');
            var l = new LocalizedLine { Metadata = tags };
            l.Text.Text = text;
            l.CharacterName = c > 0 ? text.Substring(0, c).Trim() : null;
            l.TextWithoutCharacterName.Text = c > 0 ? text.Substring(c + 1).Trim() : text;
            return l;
        }

        static bool IsTrue(object o) => o is bool b ? b : bool.TryParse(o?.ToString(), out var x) && x;

        static object Eval(string expr)
        {
            var m = Regex.Match(expr.Trim(), @"^(\w+)\((.*)\)$");
            if (!m.Success) return expr.Trim();
            var mi = Find(m.Groups[1].Value, true) ?? throw new InvalidOperationException("No function named " + m.Groups[1].Value);
            var args = m.Groups[2].Value.Split(',').Select(a => a.Trim().Trim('"')).Where(a => a.Length > 0).ToArray();
            return Call(mi, args);
        }

        static object Call(MethodInfo mi, string[] args)
        {
            var ps = mi.GetParameters();
            var vals = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType;
                vals[i] = i >= args.Length ? (ps[i].HasDefaultValue ? ps[i].DefaultValue : null)
                    : t == typeof(string) ? args[i]
                    : t.IsEnum ? Enum.Parse(t, args[i], true)
                    : System.Convert.ChangeType(args[i], t, CultureInfo.InvariantCulture);
            }
            return mi.Invoke(null, vals);
        }

        /// <summary>Static methods with [YarnCommand]/[YarnFunction] in the assemblies that use Yarn.</summary>
        static MethodInfo Find(string name, bool function)
        {
            if (commands == null || !(function ? functions : commands).ContainsKey(name))
            {
                commands = new();
                functions = new();
                var stubs = typeof(DialogueRunner).Assembly;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a != stubs && !a.GetReferencedAssemblies().Any(n => n.Name == stubs.GetName().Name)) continue;
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var mi in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                    {
                        var c = mi.GetCustomAttribute<YarnCommandAttribute>();
                        if (c != null) commands[c.Name] = mi;
                        var f = mi.GetCustomAttribute<YarnFunctionAttribute>();
                        if (f != null) functions[f.Name] = mi;
                    }
                }
            }
            return (function ? functions : commands).GetValueOrDefault(name);
        }
    }
}
