/*
 * Google Play Games version of ServiceManager's sign-in, achievement and leaderboard operations.
 * Each operation hands its result to a callback instead of returning it. With no network, the
 * achievement and leaderboard calls answer at once with an empty or default result. Auth stores
 * its outcome in serviceAuthStatus. Leaderboard loading chains two asynchronous requests, scores
 * first and then user profiles, before calling back.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace NativeServicesUtils
{
    public class AndroidManager : ServiceManager
    {
        /// <summary>
        /// Single shared instance, created lazily on the first GetInstance call; hasInstance
        /// records that it exists.
        /// </summary>
        private static AndroidManager current;
        private static bool hasInstance = false;
        
        public static AndroidManager GetInstance()
        {
            if (!hasInstance)
            {
                current = new AndroidManager();
                hasInstance = true;
            }

            return current;
        }

        protected override void Auth(Action<bool> callback)
        {
            if (serviceAuthStatus == ServiceAuthStatus.Success)
            {
                // An earlier successful sign-in answers true at once, and the platform setup and
                // sign-in below still run.
                callback(true);
            }
            
            Debug.Log("FreakTruck: try service auth");
            
            // On every call the Play Games platform is set up with a default configuration and
            // activated as Social's platform, before the network check.
            GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
			
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
			
            GooglePlayGames.PlayGamesPlatform.Activate();

            // With no connection the status becomes Failed and the callback gets false without any
            // sign-in attempt.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("FreakTruck: no internet connection");
                serviceAuthStatus = ServiceAuthStatus.Failed;
                callback(false);
                return;
            }
            
            // Sign-in is asynchronous; the stored status is updated before the callback runs, so
            // the callback sees the new value.
            Social.localUser.Authenticate((bool result) =>
            {
                serviceAuthStatus = result ? ServiceAuthStatus.Success : ServiceAuthStatus.Failed;
                callback(result);
            });
        }

        protected override void LoadAchievements(Action<Dictionary<string, GameAchievement>> callback)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("FreakTruck: no internet connection");
                // Offline callers get an empty dictionary, not null.
                callback(new Dictionary<string, GameAchievement>());
                return;
            }
            
            Social.LoadAchievements((IAchievement[] achievements) =>
			{
                var achievementsDictionary = new Dictionary<string, GameAchievement>();
                
                if (achievements != null)
                {
                    foreach (IAchievement achievement in achievements)
                    {
                        // The title and descriptions are read only from the Play Games achievement
                        // type, so each entry is expected to be a PlayGamesAchievement.
                        GooglePlayGames.PlayGamesAchievement serviceAchievement = achievement as GooglePlayGames.PlayGamesAchievement;
                        
                        // Entries are keyed by service id, and Dictionary.Add throws on a repeated
                        // id. Progress is stored as a fraction: a completed achievement gives 1,
                        // otherwise a percentCompleted of 45 gives 0.45.
                        achievementsDictionary.Add(achievement.id, new GameAchievement { 
                            serviceId = achievement.id, 
                            progress = achievement.completed ? 1 : achievement.percentCompleted/100.0, 
                            name = serviceAchievement.title, 
                            description = serviceAchievement.unachievedDescription, 
                            completeDescription = serviceAchievement.achievedDescription
                        });
                    }
                }
                
                // A null achievement array also produces an empty dictionary.
                callback(achievementsDictionary);
			});
        }

        protected override void UpdateAchievement(GameAchievement gameAchievement, Action<bool> callback)
        {
            // The stored 0 to 1 fraction is turned back into the percentage the service expects,
            // so 0.45 is reported as 45.
            Social.ReportProgress(gameAchievement.serviceId, gameAchievement.progress * 100, callback);
        }

        protected override void LoadLeaderboard(string leaderboardID, int startIndex, int endIndex, Action<GameScore, GameScore[]> callback)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("FreakTruck: no internet connection");
                // Offline, and on each failed or empty path below, the local player gets a
                // placeholder entry of rank 1 and value 0, and the table is null.
                callback(new GameScore() { userName = Social.localUser.userName, rank = 1, value = 0 }, null);
                return;
            }
            
            // Reads from the top of the public all-time board, with endIndex as the number of rows
            // to fetch.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadScores(
                    leaderboardID,
                    GooglePlayGames.BasicApi.LeaderboardStart.TopScores,
                    endIndex,
                    GooglePlayGames.BasicApi.LeaderboardCollection.Public,
                    GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime,
                    (GooglePlayGames.BasicApi.LeaderboardScoreData lsData) =>
                    {
                        if(lsData != null) 
                        {
                            // scores is the visible table, and PlayerScore is the local player's
                            // own entry, which can be null.
                            IScore[] scores = lsData.Scores;
                            
                            IScore playerScore = lsData.PlayerScore;
                            
                            // Each branch ends in one callback call, with the local player's entry
                            // first and then the table or null.
                            if (scores.Length > 0)
                            {
                                string[] userIDs = new string[scores.Length];
                                
                                Debug.Log("LoadLeaderboard: " + scores.Length);
                                
                                for (int i = 0; i < userIDs.Length; i++)
                                {
                                    IScore score = scores[i];
                                    
                                    Debug.Log("LoadLeaderboard item: " + score.rank+" - "+ score.userID+ " - "+ score.value);
                                    
                                    userIDs[i] = score.userID;
                                }
                                
                                // Names come from a second request; entries are paired with scores
                                // by user id.
                                Social.Active.LoadUsers(userIDs, (IUserProfile[] users) =>
                                {
                                    // When no profiles come back the table is dropped, and only
                                    // the player's entry is returned.
                                    if(users != null && users.Length > 0) 
                                    {
                                        // Sized to the score count; a score whose user is not
                                        // returned keeps an empty name.
                                        GameScore[] gameScores = new GameScore[scores.Length];
                                        
                                        Debug.Log("LoadUsers: " + users.Length);
                                        
                                        // Each score looks up its user by id, whatever order or
                                        // count the users come back in.
                                        for (int i = 0; i < scores.Length; i++)
                                        {
                                            IUserProfile user = Array.Find(users, u => u != null && u.id == scores[i].userID);
                                            
                                            if (user != null)
                                                Debug.Log("User item: " + user.id + " - " + user.userName + " - "+user.state + " - "+user.isFriend);
                                            
                                            // Rank and value come from the score, and the name
                                            // comes from the matched profile.
                                            gameScores[i] = new GameScore()
                                            {
                                                userName = user != null ? user.userName : string.Empty,
                                                rank = scores[i].rank,
                                                value = scores[i].value
                                            };
                                        }
                                        
                                        // The player entry always uses the local user name, with
                                        // the service's rank and value when the service provides
                                        // them.
                                        if(playerScore != null)
                                        {
                                            callback(new GameScore() { userName = Social.localUser.userName, rank = playerScore.rank, value = playerScore.value }, gameScores);
                                        }
                                        else
                                        {
                                            callback(new GameScore() { userName = Social.localUser.userName, rank = 1, value = 0 }, gameScores);
                                        }
                                    }
                                    else if(playerScore != null)
                                    {
                                        callback(new GameScore() { userName = Social.localUser.userName, rank = playerScore.rank, value = playerScore.value }, null);
                                    }
                                    else
                                    {
                                        callback(new GameScore() { userName = Social.localUser.userName, rank = 1, value = 0 }, null);
                                    }
                                });
                            }
                            else if(playerScore != null)
                            {
                                callback(new GameScore() { userName = Social.localUser.userName, rank = playerScore.rank, value = playerScore.value }, null);
                            }
                            else
                            {
                                callback(new GameScore() { userName = Social.localUser.userName, rank = 1, value = 0 }, null);
                            }                                
                        }
                        else
                        {
                            callback(new GameScore() { userName = Social.localUser.userName, rank = 1, value = 0 }, null);
                        }
                    });
        }

        protected override void UpdateLeaderboard(string leaderboardID, long score, Action<bool> callback)
        {
            Debug.Log("UpdateLeaderboard: " + leaderboardID + " / " + score);
            // Passes the score and board id straight to Social, and success is reported through
            // the callback.
            Social.ReportScore(score, leaderboardID, callback);
        }
    }
}
