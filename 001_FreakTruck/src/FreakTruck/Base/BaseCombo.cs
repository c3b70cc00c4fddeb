/*
 * Defines the combo table and its scoring: groups of tags, a map from each tag to a short code,
 * and three chain tables that pair ordered GameTag sequences with a BaseCombo holding message
 * text, colour, score and xp. InitComboTags must run once before any lookup. It joins each tag
 * sequence into an underscore-separated code string, stores the combo under that string, and
 * registers every message id with GameStatistic. At play time callers pass lists of chain strings,
 * which AddTagsToCombos can extend with tag codes. The Check methods look each string up and call
 * ApplyCombo, which records the hit, shows a message, grants xp, notifies missions and returns the
 * score to be summed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck.Base
{
    /// <summary>
    /// Each instance is one combo reward; the static members hold the shared tables that
    /// InitComboTags turns into string-keyed lookups.
    /// </summary>
    public class BaseCombo
    {
        #region Game objects
        //человеки
        internal static GameTag humanTags = GameTag.Man | GameTag.Woman | GameTag.Fat | GameTag.OldMan |
                                                     GameTag.OldWoman | GameTag.Bum | GameTag.Remonstrant |
                                                     GameTag.Velo | GameTag.Carriage;

        //легкие прзрачные машины
        internal static GameTag lightCarTags = GameTag.Moto | GameTag.Cart | GameTag.Car;

        //тяжелые непрозрачные машины
        internal static GameTag heavyCarTags = GameTag.Bus | GameTag.Truck | GameTag.Hard;

        //тяжелые препятствия
        internal static GameTag heavyObstacleTags = GameTag.TrashCan | GameTag.StreetLight | GameTag.RoadSign | GameTag.Tree | GameTag.PhoneBooth | GameTag.Banner;
        #endregion

        #region Game Doictionaries 
        /// <summary>
        /// Each value is a short code used to build chain strings. Codes must be unique, because
        /// InitComboTags throws on a repeated value. Any tag used in a chain table or set on an
        /// object needs an entry here, or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        internal static Dictionary<GameTag, string> tagToString = new Dictionary<GameTag, string>()
        {
            { GameTag.None, "none"},
            { GameTag.Human, "h"},
            { GameTag.Woman, "hw"},
            { GameTag.Man, "hm"},
            { GameTag.Fat, "hf"},
            { GameTag.OldMan, "hmo"},
            { GameTag.OldWoman, "hwo"},
            { GameTag.Bum, "hb"},
            { GameTag.Remonstrant, "hr"},
            { GameTag.Velo, "hv"},
            { GameTag.Carriage, "hc"},

            { GameTag.Vehicle, "v"},
            { GameTag.Car, "vc"},
            { GameTag.LightCar, "vl"},
            { GameTag.HeavyCar, "vh"},
            { GameTag.Moto, "vm"},
            { GameTag.Bus, "vhb"},
            { GameTag.Truck, "vht"},
            { GameTag.Cart, "vct"},
            { GameTag.Hard, "vh1"},
            { GameTag.Government, "gvm"},
            { GameTag.Gold, "gold"},

            { GameTag.Obstacle, "o"},
            { GameTag.TrashCan, "otc"},
            { GameTag.StreetLight, "osl"},
            { GameTag.RoadSign, "ors"},
            { GameTag.Tree, "otr"},
            { GameTag.PhoneBooth, "opb"},
            { GameTag.Banner, "obn"},


            { GameTag.GovernmentCar, "vgvm"},
            { GameTag.GoldCar, "vgold"}
        };
        #endregion

        #region Scores 
        /// <summary>
        /// Color(r, g, b) sets alpha to 1, so every colour here is fully opaque.
        /// </summary>
        internal static Color whiteColor = new Color(1.0f, 1.0f, 1.0f);
        internal static Color redColor = new Color(1.0f, 0f, 0f);
        internal static Color orangeColor = new Color(1.0f, 0.65f, 0f);
        internal static Color pinkColor = new Color(1.0f, 0.75f, 0.8f);
        internal static Color violetColor = new Color(0.54f, 0f, 1.0f);
        internal static Color blueColor = new Color(0f, 0f, 1.0f);
        internal static Color softBlueColor = new Color(0.25f, 0.66f, 1f);
        internal static Color greenColor = new Color(0f, 1.0f, 0f);
        internal static Color limeGreenColor = new Color(0.6f, 1.0f, 0.6f);
        #endregion

        #region Simple collision combos 
        //Внутренние комбо перемножаются и расчитываются со всех попавших в них объектов
        internal static Dictionary<GameTag[], BaseCombo> internalCollisionChains =
            new Dictionary<GameTag[], BaseCombo>()
        {
            {
                new GameTag[]
                {
                    GameTag.LightCar,
                    GameTag.Human, GameTag.Human,
                    GameTag.Human, GameTag.Human,
                    GameTag.Human
                }, 
                new BaseCombo("BOWLING!", redColor, 3000.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.LightCar,
                    GameTag.LightCar,
                    GameTag.LightCar,
                    GameTag.LightCar
                },    
                new BaseCombo("STRIKE!", whiteColor, 1000.0f, 150) 
            },

            {
                new GameTag[]
                {
                    GameTag.Human,
                    GameTag.Human,
                    GameTag.Human, GameTag.Human,
                    GameTag.Human, GameTag.Human
                },  
                new BaseCombo("MASSACRE!", redColor, 3000.0f, 150) 
            },

            {
                new GameTag[]
                {
                    GameTag.Woman,
                    GameTag.Man, GameTag.Man, GameTag.Man
                },   
                new BaseCombo("HOE!", pinkColor, 500.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.Man,
                    GameTag.Woman, GameTag.Woman, GameTag.Woman
                }, 
                new BaseCombo("CASANOVA!", pinkColor, 500.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.Fat, GameTag.Fat, GameTag.Fat
                },                   
                new BaseCombo("FAT PARTY!", pinkColor, 500.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.LightCar,
                    GameTag.Man, GameTag.Woman
                }, 
                new BaseCombo("SWEETHEARTS!", redColor, 500.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.Human,
                    GameTag.GovernmentCar
                }, 
                new BaseCombo("BUSTED!", violetColor, 1000.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.Human,
                    GameTag.Bus
                }, 
                new BaseCombo("TO SCHOOL!", greenColor, 250.0f, 150)
            },

            {
                new GameTag[]
                {
                    GameTag.Human,
                    GameTag.LightCar
                }, 
                new BaseCombo("TAXI!", greenColor, 100.0f, 150)
            }
        };

        //Внешние комбо перемножаются и расчитываются ТОЛЬКО со всей машины
        public static Dictionary<GameTag[], BaseCombo> externalCollisionChains =
            new Dictionary<GameTag[], BaseCombo>()
        {
        };

        /// <summary>
        /// As in the collision tables, the keys are GameTag arrays that InitComboTags only
        /// enumerates. Order within an array matters because it fixes the order of codes in the
        /// chain string: Moto then Bus becomes "vm_vhb".
        /// </summary>
        internal static Dictionary<GameTag[], BaseCombo> simpleDestroyChains =
            new Dictionary<GameTag[], BaseCombo>()
        {
            {
               new GameTag[]
               {
                   GameTag.LightCar,
                   GameTag.Truck
               }, 
               new BaseCombo("EL MATADOR!", orangeColor, 200.0f, 150)
            },
            {
                new GameTag[]
                {
                    GameTag.LightCar,
                    GameTag.Bus
                }, 
                new BaseCombo("GOREFEST!", orangeColor, 200.0f, 150)
            },
            {
                new GameTag[]
                {
                    GameTag.Moto,
                    GameTag.GovernmentCar
                }, 
                new BaseCombo("JOKER!", violetColor, 1500.0f, 150)
            },
            {
                new GameTag[]
                {
                    GameTag.LightCar,
                    GameTag.GovernmentCar
                }, 
                new BaseCombo("ANARCHY!", violetColor, 1500.0f, 150)
            },
            {
                new GameTag[]
                {
                    GameTag.Moto,
                    GameTag.Bus
                }, 
                new BaseCombo("DAEMON!", orangeColor, 300.0f, 150)
            },
        };
        #endregion

        #region Other Combos
        /// <summary>
        /// The float key is carried with the combo. In this file only the combo's messageId is
        /// used, and InitComboTags registers it for statistics.
        /// </summary>
        internal static KeyValuePair<float, BaseCombo> highFlyCar = new KeyValuePair<float, BaseCombo>(
            5, 
            new BaseCombo("TO THE SKY!", softBlueColor, 500.0f, 150)); //передаваемая величина скорости для breakdown состояния

        internal static KeyValuePair<float, BaseCombo> highFlyHuman = new KeyValuePair<float, BaseCombo>(
            5, 
            new BaseCombo("ASTRONAUT!", softBlueColor, 500.0f, 150)); //скорость для человека при попадании
        #endregion

        /// <summary>
        /// These are filled by InitComboTags from the three chain tables and keyed by chain string;
        /// lookups made before that call find nothing.
        /// </summary>
        internal static Dictionary<string, BaseCombo> internalCollisionCombos = new Dictionary<string, BaseCombo>();
        internal static Dictionary<string, BaseCombo> externalCollisionCombos = new Dictionary<string, BaseCombo>();
        internal static Dictionary<string, BaseCombo> simpleDestroyCombos = new Dictionary<string, BaseCombo>();

        //конвертация игровых ТЕГОВ в строки
        internal static void InitComboTags()
        {
            // Rejects duplicate codes, since two tags that share a code would produce identical
            // chain strings.
            HashSet<string> tagCheck = new HashSet<string>();
            foreach(var tag in tagToString)
                if(!tagCheck.Add(tag.Value))
                    throw new Exception("tagToString double value");


            //конвертация Enums в комбинации
            var comboCounts = new Dictionary<string, ulong>();
            foreach(var combo in internalCollisionChains)
            {
                var tags = combo.Key;
                // Example: { LightCar, Human, Human, Human, Human, Human } becomes "vl_h_h_h_h_h"
                // for BOWLING!. An empty tag array would throw at tags[0].
                var chain = tagToString[tags[0]];
                for(var i = 1; i < tags.Length; i++)
                    chain += "_" + tagToString[tags[i]];

                // Add throws ArgumentException if two sequences produce the same string.
                // comboCounts.Add throws the same way if two combos share a messageId, so message
                // ids must be unique across all tables and both fly combos. A second call to
                // InitComboTags throws for the same reason.
                internalCollisionCombos.Add(chain, combo.Value);
                comboCounts.Add(combo.Value.messageId, 0);
            }
            // As declared here, externalCollisionChains has no entries, so this loop adds nothing
            // unless entries are put into the public table before the call.
            foreach(var combo in externalCollisionChains)
            {
                var tags = combo.Key;
                var chain = tagToString[tags[0]];
                for(var i = 1; i < tags.Length; i++)
                    chain += "_" + tagToString[tags[i]];

                externalCollisionCombos.Add(chain, combo.Value);
                comboCounts.Add(combo.Value.messageId, 0);
            }
            foreach(var combo in simpleDestroyChains)
            {
                var tags = combo.Key;
                var chain = tagToString[tags[0]];
                for(var i = 1; i < tags.Length; i++)
                    chain += "_" + tagToString[tags[i]];

                simpleDestroyCombos.Add(chain, combo.Value);
                comboCounts.Add(combo.Value.messageId, 0);
            }
            // The fly combos are in no chain table, so their ids are registered separately here.
            comboCounts.Add(highFlyCar.Value.messageId, 0);
            comboCounts.Add(highFlyHuman.Value.messageId, 0);
            // Passes every message id to GameStatistic with a starting count of zero.
            GameStatistic.InitCombos(comboCounts);
        }

        /// <summary>
        /// Returns every combo string extended by every tag code, with combos in the outer loop:
        /// ["vl", "h"] with ["hm", "hw"] gives "vl_hm", "vl_hw", "h_hm", "h_hw". An empty list on
        /// either side gives an empty result, and the input lists are left unchanged.
        /// </summary>
        internal static List<string> AddTagsToCombos(List<string> combos, List<string> gameTags)
        {
            var totalCombos = new List<string>();
            foreach(var combo in combos)
                foreach(var tag in gameTags)
                    totalCombos.Add(combo + "_" + tag);

            return totalCombos;
        }

        /// <summary>
        /// Serves both as the message text shown to the player and as the statistics key registered
        /// in InitComboTags.
        /// </summary>
        public string messageId;
        public Color messageColor;
        /// <summary>
        /// ApplyCombo returns this value for the caller to add up; xp is added directly to
        /// LevelManager.Current.playerXP.
        /// </summary>
        public float scores;
        public float xp;

        public BaseCombo(string messageId, Color messageColor, float scores, float xp)
        {
            this.messageId = messageId;
            this.messageColor = messageColor;
            this.scores = scores;
            this.xp = xp;
        }

        /// <summary>
        /// Records the combo, shows its message, adds its xp to playerXP and notifies missions; the
        /// returned scores let callers sum several combos.
        /// </summary>
        public float ApplyCombo()
        {
            //цвет и тип комбо
            GameStatistic.AddCombo(this.messageId, 1);

            //создание сообщения
            GameMessage message = LevelManager.Current.CreateGameMessage(
                LevelManager.Current.comboMessagePrefab, this.messageColor, this.messageId);
            
            // Sets the start position from the prefab's anchored position before ReuseEffect is
            // called on the message.
            message.startPosition = LevelManager.Current.comboMessagePrefab.selfRectTransform.anchoredPosition;
            message.ReuseEffect();

            LevelManager.Current.playerXP += this.xp;
            // In free mode every daily mission is told about the combo; otherwise only the current
            // campaign mission is.
            if(LevelManager.Current.freeMode)
            { 
                foreach(var mission in LevelManager.dailyMissions)
                {
                    mission.OnComboComplete(this);
                }
            }
            else
            {
                LevelManager.campaignMission.OnComboComplete(this);
            }

            return this.scores;
        }

        #region BASIC_COMBO_PARSER
        /// <summary>
        /// Adds the score of each chain that is a known internal combo. Unknown strings add
        /// nothing, and a string listed twice applies its combo twice. Keys depend on order:
        /// ["h_vl", "h_vl", "vl_h"] matches TAXI! twice for 200 and ignores "vl_h".
        /// </summary>
        internal static float CheckInternalCombo(List<string> chains)
        {
            var score = 0.0f;
            foreach(var chain in chains)
                if(internalCollisionCombos.ContainsKey(chain))
                    score += internalCollisionCombos[chain].ApplyCombo();

            return score;
        }

        /// <summary>
        /// Does the same lookup over externalCollisionCombos; with no external entries it returns 0
        /// and applies nothing.
        /// </summary>
        internal static float CheckExternalCombo(List<string> chains)
        {
            var score = 0.0f;
            foreach(var chain in chains)
            {
                if(externalCollisionCombos.ContainsKey(chain))
                {
                    var externalCombo = externalCollisionCombos[chain];
                    score += externalCombo.ApplyCombo();
                }
            }

            return score;
        }

        /// <summary>
        /// Example: a Moto destroying a Bus produces "vm_vhb", which applies DAEMON! and adds 300.
        /// </summary>
        internal static float CheckSimpleDestroyCombo(List<string> chains)
        {
            var score = 0.0f;
            foreach(var chain in chains)
            {
                if(simpleDestroyCombos.ContainsKey(chain))
                {
                    score += simpleDestroyCombos[chain].ApplyCombo();
                }
            }
            return score;
        }
        #endregion
    }
}
