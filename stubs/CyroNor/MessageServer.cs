// Stand-in for the CyroNor message server (the game server) and its sign-in: an in-process server
// keeping one JSON file per player in DataFolder, answering from that data with MiniIT/CyroNor ExpandoObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Reply = MiniIT.ExpandoObject;

namespace CyroNor.MessageServer
{
    public class PlayerRecord
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Diamonds { get; set; }
        public string Data { get; set; } = "";
        public int Level { get; set; }
        public int Exp { get; set; }
        public int BonusDay { get; set; } = -1;     // last claimed day 0..6
        public string BonusDate { get; set; } = ""; // calendar day of the last claim
        public List<string[]> Notes { get; set; } = new List<string[]>(); // enemy, result, exp
    }

    public static class MessageServer
    {
        public static string DataFolder { get; set; }
        public static Func<DateTime> Clock = () => DateTime.Now;

        static string FileOf(int id) => Path.Combine(DataFolder, "player" + id + ".json");
        public static PlayerRecord Load(int id) => id > 0 && File.Exists(FileOf(id))
            ? JsonSerializer.Deserialize<PlayerRecord>(File.ReadAllText(FileOf(id))) : null;
        static void Store(PlayerRecord p)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(FileOf(p.Id), JsonSerializer.Serialize(p));
        }
        public static List<PlayerRecord> All() => !Directory.Exists(DataFolder) ? new List<PlayerRecord>()
            : Directory.GetFiles(DataFolder, "player*.json")
                .Select(f => JsonSerializer.Deserialize<PlayerRecord>(File.ReadAllText(f))).ToList();
        static string Today => Clock().ToString("yyyy-MM-dd");
        static string Clean(string s) => (s ?? "").Replace(',', ' ');

        static Reply Answer(string error = "ok")
        {
            var r = new Reply();
            r["errorCode"] = error;
            return r;
        }

        // Runs f on the stored player and stores the changes; an unknown id gets an error.
        static Reply With(int id, Func<PlayerRecord, Reply> f)
        {
            PlayerRecord p = Load(id);
            if (p == null) return Answer("unknown player");
            Reply r = f(p);
            Store(p);
            return r;
        }

        // Sign-in: an unknown id (0 on a new save) gets a new player. The reply holds the id, diamonds,
        // the daily-bonus day to claim today (-1 if claimed) and the waiting notifications, which are cleared.
        public static Reply Login(int id)
        {
            PlayerRecord p = Load(id) ?? new PlayerRecord { Id = All().Select(x => x.Id).DefaultIfEmpty(0).Max() + 1 };
            Reply r = Diamonds(p, Answer());
            r["id"] = p.Id;
            r["bonusDay"] = p.BonusDate == Today ? -1 : (p.BonusDay + 1) % 7;
            if (p.Notes.Count > 0)
            {
                Reply n = Answer();
                n["enemy"] = string.Join(",", p.Notes.Select(x => x[0]));
                n["result"] = string.Join(",", p.Notes.Select(x => x[1]));
                n["exp"] = string.Join(",", p.Notes.Select(x => x[2]));
                r["notifications"] = n;
                p.Notes.Clear();
            }
            Store(p);
            return r;
        }

        public static Reply GetDiamonds(int id) => With(id, p => Diamonds(p, Answer()));

        public static Reply CheckDiamonds(int id, int amount) => With(id, p =>
        {
            Reply r = Diamonds(p, Answer());
            r["enough"] = amount >= 0 && p.Diamonds >= amount;
            return r;
        });

        // Adds amount, or spends it if spend (refused when the balance is short).
        public static Reply SendDiamonds(int id, int amount, bool spend) => With(id, p =>
        {
            if (amount < 0 || spend && p.Diamonds < amount) return Diamonds(p, Answer("not enough diamonds"));
            p.Diamonds += spend ? -amount : amount;
            return Diamonds(p, Answer());
        });

        static Reply Diamonds(PlayerRecord p, Reply r)
        {
            r["diamonds"] = p.Diamonds;
            return r;
        }

        public static Reply SavePlayerData(int id, string name, int level, int exp, string data) => With(id, p =>
        {
            p.Name = Clean(name);
            p.Level = level;
            p.Exp = exp;
            p.Data = data ?? "";
            return Answer();
        });

        // Up to 3 other players with uploaded data, nearest in experience first; lists joined by ','.
        public static Reply FindRivals(int id)
        {
            PlayerRecord me = Load(id);
            if (me == null) return Answer("unknown player");
            var rivals = All().Where(x => x.Id != id && x.Data != "").OrderBy(x => Math.Abs(x.Exp - me.Exp)).Take(3).ToList();
            if (rivals.Count == 0) return Answer("no rivals");
            Reply r = Answer();
            r["list"] = string.Join(",", rivals.Select(x => x.Id));
            r["names"] = string.Join(",", rivals.Select(x => x.Name));
            r["levels"] = string.Join(",", rivals.Select(x => x.Level));
            r["data"] = string.Join(",", rivals.Select(x => x.Data));
            return r;
        }

        // Leaves the rival a notification of a battle the player fought against them.
        public static Reply SendNotification(int id, int rival, bool result, int exp)
        {
            PlayerRecord me = Load(id);
            if (me == null) return Answer("unknown player");
            return With(rival, p =>
            {
                p.Notes.Add(new[] { me.Name, result.ToString(), exp.ToString() });
                return Answer();
            });
        }

        // Named requests: "player.UpdateDailyBonus" claims today's bonus (reply "day"), once per calendar
        // day; "player.GetRating" gives "json" = {"result":[{"id","name","exp"}...]}, top (int)args by experience.
        public static Reply Request(int id, string method, object args)
        {
            if (method == "player.GetRating")
            {
                if (Load(id) == null) return Answer("unknown player");
                var top = All().OrderByDescending(x => x.Exp).ThenBy(x => x.Id).Take(args is int n ? n : 10)
                    .Select(x => new { id = x.Id, name = x.Name, exp = x.Exp });
                Reply r = Answer();
                r["json"] = JsonSerializer.Serialize(new { result = top });
                return r;
            }
            if (method == "player.UpdateDailyBonus") return With(id, p =>
            {
                if (p.BonusDate == Today) return Answer("already claimed");
                p.BonusDay = (p.BonusDay + 1) % 7;
                p.BonusDate = Today;
                Reply r = Answer();
                r["day"] = p.BonusDay;
                return r;
            });
            return Answer("unknown method");
        }
    }
}
