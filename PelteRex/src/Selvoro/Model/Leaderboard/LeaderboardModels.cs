/*
 * JSON-mapped leaderboard data and the helpers that read it. A LeaderboardBundle holds one global
 * LeaderboardScope, an array of per-game scopes and a flat array of user profiles; each scope has
 * a season board and a level board. Board entries refer to users only by UserId, so
 * LeaderboardProfiles.Index builds a UserId-to-profile dictionary for matching them.
 * LeaderboardSelection checks a bundle, orders its scopes and picks the board for a game and mode,
 * falling back to the global scope. LeaderboardPlaceChange turns a place change into a movement
 * value, and every public helper tolerates null input.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selvoro.Model.Leaderboard
{
    [Serializable]
    public class LeaderboardBundle
    {
        [JsonProperty("generatedAtUtc")]
        public DateTimeOffset GeneratedAtUtc;

        [JsonProperty("comparisonCutoffUtc")]
        public DateTimeOffset? ComparisonCutoffUtc;

        [JsonProperty("season")]
        public LeaderboardSeason Season;

        [JsonProperty("global")]
        public LeaderboardScope Global;

        [JsonProperty("games")]
        public LeaderboardScope[] Games;

        [JsonProperty("users")]
        public LeaderboardProfile[] Users;
    }

    [Serializable]
    public class LeaderboardSeason
    {
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("startDate")]
        public string StartDate;

        [JsonProperty("endDateExclusive")]
        public string EndDateExclusive;

        [JsonProperty("startsAtUtc")]
        public DateTimeOffset StartsAtUtc;

        [JsonProperty("endsAtUtc")]
        public DateTimeOffset EndsAtUtc;
    }

    [Serializable]
    public class LeaderboardScope
    {
        [JsonProperty("gameId")]
        public int? GameId;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("displayOrder")]
        public int DisplayOrder;

        [JsonProperty("season")]
        public LeaderboardBoard Season;

        [JsonProperty("level")]
        public LeaderboardBoard Level;
    }

    [Serializable]
    public class LeaderboardBoard
    {
        [JsonProperty("status")]
        public string Status;

        [JsonProperty("participantCount")]
        public int ParticipantCount;

        [JsonProperty("callerPosition")]
        public int? CallerPosition;

        [JsonProperty("podium")]
        public LeaderboardEntry[] Podium;

        [JsonProperty("nearby")]
        public LeaderboardEntry[] Nearby;
    }

    [Serializable]
    public class LeaderboardEntry
    {
        [JsonProperty("userId")]
        public int UserId;

        [JsonProperty("position")]
        public int Position;

        /// <summary>
        /// Cups, Level and Score are each nullable, so an entry may carry any subset of them.
        /// </summary>
        [JsonProperty("cups")]
        public long? Cups;

        [JsonProperty("level")]
        public long? Level;

        [JsonProperty("score")]
        public long? Score;

        /// <summary>
        /// Nullable; LeaderboardPlaceChange.Movement maps null to Hidden and otherwise reads only
        /// the sign.
        /// </summary>
        [JsonProperty("placeChange")]
        public int? PlaceChange;
    }

    [Serializable]
    public class LeaderboardProfile
    {
        [JsonProperty("userId")]
        public int UserId;

        [JsonProperty("username")]
        public string Username;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("avatar")]
        public string Avatar;
    }

    public enum LeaderboardMovement
    {
        Hidden,
        Up,
        Down,
        Neutral
    }

    public static class LeaderboardPlaceChange
    {
        /// <summary>
        /// Reads only the sign: null gives Hidden, 3 gives Up, -2 gives Down and 0 gives Neutral.
        /// </summary>
        public static LeaderboardMovement Movement(int? placeChange)
        {
            if (placeChange == null)
                return LeaderboardMovement.Hidden;

            if (placeChange.Value > 0)
                return LeaderboardMovement.Up;

            if (placeChange.Value < 0)
                return LeaderboardMovement.Down;

            return LeaderboardMovement.Neutral;
        }
    }

    public static class LeaderboardProfiles
    {
        /// <summary>
        /// Builds a UserId-keyed dictionary from bundle.Users and skips null entries; a null bundle
        /// or a null Users array yields an empty dictionary, never null.
        /// </summary>
        public static Dictionary<int, LeaderboardProfile> Index(LeaderboardBundle bundle)
        {
            var index = new Dictionary<int, LeaderboardProfile>();
            var users = bundle != null ? bundle.Users : null;
            if (users == null)
                return index;

            for (var i = 0; i < users.Length; i++)
            {
                var profile = users[i];
                if (profile != null)
                    index[profile.UserId] = profile;
            }

            return index;
        }

        /// <summary>
        /// Prefers Name, then Username, and treats null, empty or whitespace-only values as
        /// missing; returns null when neither is usable, which leaves any fallback text to the
        /// caller.
        /// </summary>
        public static string DisplayName(LeaderboardProfile profile)
        {
            if (profile == null)
                return null;

            if (!string.IsNullOrWhiteSpace(profile.Name))
                return profile.Name;

            if (!string.IsNullOrWhiteSpace(profile.Username))
                return profile.Username;

            return null;
        }
    }

    public static class LeaderboardSelection
    {
        /// <summary>
        /// True only when the global scope and both of its boards exist, which means SelectBoard
        /// with a null gameId returns a non-null board for either showLevel value; per-game scopes
        /// are not checked.
        /// </summary>
        public static bool IsUsable(LeaderboardBundle bundle)
        {
            return bundle != null
                   && bundle.Global != null
                   && bundle.Global.Season != null
                   && bundle.Global.Level != null;
        }

        /// <summary>
        /// Returns the global scope first, whatever its DisplayOrder, followed by the non-null game
        /// scopes in ascending DisplayOrder. A missing global scope is simply left out, and a null
        /// bundle gives an empty list.
        /// </summary>
        public static List<LeaderboardScope> OrderedScopes(LeaderboardBundle bundle)
        {
            var scopes = new List<LeaderboardScope>();
            if (bundle == null)
                return scopes;

            if (bundle.Global != null)
                scopes.Add(bundle.Global);

            var games = bundle.Games;
            if (games == null || games.Length == 0)
                return scopes;

            // Each game is paired with its original array index so that ties on DisplayOrder keep
            // array order, since List.Sort is not stable on its own. Example: games A(2), B(1),
            // C(2) come out as B, A, C.
            var pairs = new List<ScopeOrder>(games.Length);
            for (var i = 0; i < games.Length; i++)
            {
                if (games[i] == null)
                    continue;
                pairs.Add(new ScopeOrder(games[i], i));
            }

            pairs.Sort(CompareScopeOrder);
            for (var i = 0; i < pairs.Count; i++)
                scopes.Add(pairs[i].Scope);

            return scopes;
        }

        /// <summary>
        /// A null gameId selects the global scope. Otherwise the first game scope whose GameId
        /// equals gameId wins, and an unmatched id also falls back to Global, which may itself be
        /// null.
        /// </summary>
        public static LeaderboardScope SelectScope(LeaderboardBundle bundle, int? gameId)
        {
            if (bundle == null)
                return null;

            if (gameId == null)
                return bundle.Global;

            var games = bundle.Games;
            if (games != null)
            {
                for (var i = 0; i < games.Length; i++)
                {
                    var scope = games[i];
                    // Lifted int? equality: a scope with a null GameId never matches here, because
                    // gameId is known to be non-null.
                    if (scope != null && scope.GameId == gameId)
                        return scope;
                }
            }

            return bundle.Global;
        }

        /// <summary>
        /// showLevel picks the scope's Level board and false picks its Season board; either can be
        /// null even when a scope is found.
        /// </summary>
        public static LeaderboardBoard SelectBoard(LeaderboardBundle bundle, int? gameId, bool showLevel)
        {
            var scope = SelectScope(bundle, gameId);
            if (scope == null)
                return null;

            return showLevel ? scope.Level : scope.Season;
        }

        /// <summary>
        /// Comparer for the sort in OrderedScopes: DisplayOrder first, then original index, so two
        /// distinct entries never compare equal.
        /// </summary>
        private static int CompareScopeOrder(ScopeOrder a, ScopeOrder b)
        {
            var byDisplay = a.Scope.DisplayOrder.CompareTo(b.Scope.DisplayOrder);
            if (byDisplay != 0)
                return byDisplay;

            return a.Index.CompareTo(b.Index);
        }

        /// <summary>
        /// Readonly pair of a scope and its position in bundle.Games, used only as a sort key.
        /// </summary>
        private readonly struct ScopeOrder
        {
            public readonly LeaderboardScope Scope;
            public readonly int Index;

            public ScopeOrder(LeaderboardScope scope, int index)
            {
                Scope = scope;
                Index = index;
            }
        }
    }
}
