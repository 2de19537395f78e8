/*
 * Builds custom drink status effects and brewable drink items through Jotunn, and adds two Harmony
 * postfixes on Player.ConsumeItem. AddCustomDrinks first calls LoadDrinkStatuses, which clones or
 * creates SE_Stats objects, stores them in the static CustomStatusEffect fields and registers them
 * with ItemManager. The item definitions that follow read those fields, so the status effects must
 * be loaded before any item is built. Most drinks follow one pattern: a mush crafted at a
 * cauldron, a finished drink cloned from a vanilla mead, and a fermenter conversion that turns one
 * mush into ten drinks. After an item is consumed, one postfix uses IsAlcoholEffect and two
 * status-name hashes to escalate drunkenness, and the other changes food and Rested timers for
 * Rolled Thistle.
 */
using System;
using System.Linq;
using ObroVio.Helpers;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using HarmonyLib;
using static ObroVio.Helpers.ServingTrayHelper;


namespace ObroVio.Patches
{
    /// <summary>
    /// Stateless apart from the static status-effect fields below, which LoadDrinkStatuses fills
    /// once and the item setup and consume postfixes read afterwards.
    /// </summary>
    public class DrinkablesPatch
    {
        /// <summary>
        /// Each field holds the Jotunn wrapper that LoadDrinkStatuses registers. Items take their
        /// consume effect from the wrapper's StatusEffect. A field stays null until that method has
        /// run, and _seModer also stays null if the vanilla GP_Moder effect is missing or is not an
        /// SE_Stats.
        /// </summary>
        private static CustomStatusEffect _juiced;
        private static CustomStatusEffect _jacked;
        private static CustomStatusEffect _tipsy;
        private static CustomStatusEffect _musty;
        private static CustomStatusEffect _hot;
        private static CustomStatusEffect _joy;
        private static CustomStatusEffect _poozy;
        private static CustomStatusEffect _drunk;
        private static CustomStatusEffect _verydrunk;
        private static CustomStatusEffect _smokedthistle;
        private static CustomStatusEffect _seModer;
        private static CustomStatusEffect _seWishbone;

        /// <summary>
        /// Recomputed on every access. GetStableHashCode gives the same value across runs and
        /// clients. The string must match the name given to the Drunk effect in LoadDrinkStatuses,
        /// because SEMan looks effects up by this hash.
        /// </summary>
        public static int DrunkHash => "se_drunk".GetStableHashCode();
        /// <summary>
        /// Must match the name of the Wasted effect, "se_verydrunk", for the escalation in the
        /// consume postfix to find it.
        /// </summary>
        public static int VeryDrunkHash => "se_verydrunk".GetStableHashCode();

        /// <summary>
        /// Decides which consumed items can trigger the drunk escalation. It compares object
        /// references against the four registered effects, so only items whose consume effect is
        /// exactly one of those instances count. Wyrmwood Spirit applies Wasted directly and is not
        /// matched here.
        /// </summary>
        internal static bool IsAlcoholEffect(StatusEffect se)
        {
            // The null-conditional operators make each comparison yield null before
            // LoadDrinkStatuses has run. A non-null se then compares unequal and the method
            // returns false instead of throwing.
            return se == _tipsy?.StatusEffect
                || se == _musty?.StatusEffect
                || se == _joy?.StatusEffect
                || se == _poozy?.StatusEffect;
        }

        /// <summary>
        /// Throws if MeadTasty, Smoked or Wishbone cannot be found, or if ObjectDB.instance is not
        /// ready. Because AddCustomDrinks calls it inside its try block, any such exception skips
        /// every status effect and item after the failing point.
        /// </summary>
        private static void LoadDrinkStatuses()
        {
            // The vanilla tasty mead's consume effect is the template for eight of the clones
            // below. Any field the code does not overwrite, such as the icon, keeps the template's
            // value.
            ItemDrop idrop = PrefabManager.Instance.GetPrefab("MeadTasty").GetComponent<ItemDrop>();

            //base tipsy
            SE_Stats _tipsyStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;

            // If the cast failed, all settings are skipped and the wrapper below is built around a
            // null effect. Every cloned block below has this same guard.
            if (_tipsyStats != null)
            {
                // name is the Unity object name that becomes the lookup hash. m_name is the text
                // shown to the player.
                _tipsyStats.name = "se_alcohol";
                _tipsyStats.m_cooldown = 3f;
                _tipsyStats.m_name = "Tipsy";
                _tipsyStats.m_tooltip = "Alcohol is great!";
                _tipsyStats.m_healthOverTime = 0f;
                // Multipliers relative to 1: stamina regenerates three times as fast and health at
                // half rate for the 10-second lifetime.
                _tipsyStats.m_staminaRegenMultiplier = 3f;
                _tipsyStats.m_healthRegenMultiplier = 0.5f;
                _tipsyStats.m_ttl = 10f;
            }
            // Registering through ItemManager makes the effect known to ObjectDB, so hash lookups
            // such as SEMan.HaveStatusEffect can find it.
            _tipsy = new CustomStatusEffect(_tipsyStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_tipsy);

            //Musty
            SE_Stats _mustyStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;

            if (_mustyStats != null)
            {
                // Uses the same string, "Musty", for the object name and the display name. Its
                // multipliers of 1 leave regeneration unchanged.
                _mustyStats.name = "Musty";
                _mustyStats.m_cooldown = 3f;
                _mustyStats.m_name = "Musty";
                _mustyStats.m_tooltip = "this feels strange";
                _mustyStats.m_healthOverTime = 0f;
                _mustyStats.m_staminaRegenMultiplier = 1f;
                _mustyStats.m_healthRegenMultiplier = 1f;
                _mustyStats.m_ttl = 10f;
            }
            _musty = new CustomStatusEffect(_mustyStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_musty);

            //Juiced
            SE_Stats _juicedStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_juicedStats != null)
            {

                // Juiced uses a 15-second cooldown and a 120-second lifetime. A speed modifier of
                // 0.2 adds 20 percent to movement speed.
                _juicedStats.name = "se_juiced";
                _juicedStats.m_cooldown = 15f;
                _juicedStats.m_name = "Juiced";
                _juicedStats.m_tooltip = "Sugar Rush zoom zoom!";
                _juicedStats.m_healthOverTime = 0f;
                _juicedStats.m_staminaRegenMultiplier = 1f;
                _juicedStats.m_healthRegenMultiplier = 1f;
                _juicedStats.m_speedModifier = 0.2f;
                _juicedStats.m_ttl = 120f;
            }
            _juiced = new CustomStatusEffect(_juicedStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_juiced);

            //Jacked
            SE_Stats _jackedStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_jackedStats != null)
            {

                // The object name "se_juiced2" differs from the field and display name. Lookups by
                // hash must use this string.
                _jackedStats.name = "se_juiced2";
                _jackedStats.m_cooldown = 15f;
                _jackedStats.m_name = "Jacked";
                _jackedStats.m_tooltip = "SWEET! You feel stamina returning slowly!";
                _jackedStats.m_healthOverTime = 0f;
                _jackedStats.m_staminaRegenMultiplier = 1f;
                _jackedStats.m_healthRegenMultiplier = 1f;
                // Restores 240 stamina spread over 120 seconds, which matches the 120-second
                // lifetime.
                _jackedStats.m_staminaOverTime = 240f;
                _jackedStats.m_staminaOverTimeDuration = 120f;
                _jackedStats.m_ttl = 120f;
            }
            _jacked = new CustomStatusEffect(_jackedStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_jacked);

            //Hot
            SE_Stats _hotStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_hotStats != null)
            {

                _hotStats.name = "se_hot";
                _hotStats.m_cooldown = 60f;
                _hotStats.m_name = "HOT";
                _hotStats.m_tooltip = "IT BURNS";
                _hotStats.m_healthOverTime = 0f;
                _hotStats.m_staminaRegenMultiplier = 1f;
                _hotStats.m_healthRegenMultiplier = 1f;
                // A negative run-stamina drain modifier of -0.2 lowers stamina used while running
                // by 20 percent.
                _hotStats.m_runStaminaDrainModifier = -0.2f;
                // Adds a Weak modifier for fire damage to the cloned list of damage modifiers, so
                // the player takes extra fire damage while the effect lasts.
                _hotStats.m_mods.Add(new HitData.DamageModPair { m_modifier = HitData.DamageModifier.Weak, m_type = HitData.DamageType.Fire });
                _hotStats.m_ttl = 120f;
            }
            _hot = new CustomStatusEffect(_hotStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_hot);

            // Joy
            SE_Stats _joyStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_joyStats != null)
            {
                _joyStats.name = "se_joy";
                _joyStats.m_cooldown = 5f;
                _joyStats.m_name = "Joy";
                _joyStats.m_tooltip = "HAPPY HAPPY JOY JOY";
                _joyStats.m_healthOverTime = 0f;
                _joyStats.m_staminaRegenMultiplier = 1f;
                _joyStats.m_healthRegenMultiplier = 1f;
                // Adds 100 to maximum carry weight. A jump-stamina modifier of -1.0 cancels the
                // stamina cost of jumping.
                _joyStats.m_addMaxCarryWeight = 100f;
                _joyStats.m_jumpStaminaUseModifier = -1.0f;
                _joyStats.m_ttl = 240f;
            }
            _joy = new CustomStatusEffect(_joyStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_joy);

            // Poozy
            SE_Stats _poozyStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_poozyStats != null)
            {
                _poozyStats.name = "Poozy";
                _poozyStats.m_cooldown = 600f;
                _poozyStats.m_name = "Poozy";
                _poozyStats.m_tooltip = "i have a sinking feeling about this";
                _poozyStats.m_healthOverTime = 0f;
                _poozyStats.m_staminaRegenMultiplier = 1f;
                _poozyStats.m_healthRegenMultiplier = 1f;
                // Slows movement by 50 percent for 120 seconds. The 600-second cooldown is the
                // longest of the cloned effects.
                _poozyStats.m_speedModifier = -0.5f;
                _poozyStats.m_ttl = 120f;
            }
            _poozy = new CustomStatusEffect(_poozyStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_poozy);

            // Drunk (minor) — SE_Stats, copied from the tasty mead effect as a template
            SE_Stats _drunkStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_drunkStats != null)
            {
                // Matches the string behind DrunkHash. The consume postfix adds this effect, and
                // no item points to it directly.
                _drunkStats.name = "se_drunk";
                _drunkStats.m_name = "Drunk";
                _drunkStats.m_tooltip = "Your feet forget the path.";
                _drunkStats.m_cooldown = 30f;
                _drunkStats.m_ttl = 120f;

                // Cuts speed by 15 percent, raises run stamina drain by 15 percent and slows
                // stamina regeneration to 0.8 of normal. Health-related fields keep the template's
                // values because they are not reset here.
                _drunkStats.m_speedModifier = -0.15f;
                _drunkStats.m_runStaminaDrainModifier = 0.15f;
                _drunkStats.m_staminaRegenMultiplier = 0.8f;
            }
            _drunk = new CustomStatusEffect(_drunkStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_drunk);

            // Very Drunk (major) — SE_Stats, copied from the tasty mead effect as a template
            SE_Stats _verydrunkStats = UnityEngine.Object.Instantiate(idrop.m_itemData.m_shared.m_consumeStatusEffect) as SE_Stats;
            if (_verydrunkStats != null)
            {
                // Matches the string behind VeryDrunkHash. The postfix upgrades Drunk into this
                // effect, and Wyrmwood Spirit applies it directly.
                _verydrunkStats.name = "se_verydrunk";
                _verydrunkStats.m_name = "Wasted";
                _verydrunkStats.m_tooltip = "Your liver hates you.";
                _verydrunkStats.m_cooldown = 30f;
                _verydrunkStats.m_ttl = 90f;

                // Stronger than Drunk: speed drops 25 percent and run drain rises 65 percent, but
                // regeneration is only cut to 0.9 of normal, with a shorter 90-second lifetime.
                _verydrunkStats.m_speedModifier = -0.25f;
                _verydrunkStats.m_runStaminaDrainModifier = 0.65f;
                _verydrunkStats.m_staminaRegenMultiplier = 0.9f;
            }
            _verydrunk = new CustomStatusEffect(_verydrunkStats, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_verydrunk);

            //Status Effect smokedthistle

            StatusEffect seSmoked = ObjectDB.instance.GetStatusEffect("Smoked".GetStableHashCode());
            // Unlike the clones above, this effect is created fresh. Only the icon comes from the
            // vanilla Smoked effect, and every other field keeps the SE_Stats defaults except
            // those set below.
            SE_Stats seSmokedThistle = ScriptableObject.CreateInstance<SE_Stats>();
            seSmokedThistle.m_icon = seSmoked.m_icon;
            seSmokedThistle.name = "Thistled";
            seSmokedThistle.m_name = "Thistled";
            seSmokedThistle.m_ttl = 60;

            seSmokedThistle.m_speedModifier = -0.15f;

            // A repeat interval of 0 is set explicitly. The effect only slows movement by 15
            // percent for 60 seconds.
            seSmokedThistle.m_repeatInterval = 0;


            // Rolled Thistle takes its consume effect from this wrapper. The thistle postfix adds
            // the timer changes separately.
            _smokedthistle = new CustomStatusEffect(seSmokedThistle, fixReference: false);
            ItemManager.Instance.AddStatusEffect(_smokedthistle);

            // Copy the stat seed from the vanilla GP_Moder SE
            var baseMod = ObjectDB.instance.GetStatusEffect("GP_Moder".GetStableHashCode()) as SE_Stats;
            // Registration depends on this lookup. If GP_Moder is absent or not an SE_Stats,
            // _seModer stays null and Wayfinder's Brew is built with no consume effect.
            if (baseMod != null)
            {
                // Clones the vanilla forsaken-power effect so that its other stats carry over,
                // then resets the listed regeneration, carry and speed values to neutral and gives
                // it a 600-second lifetime.
                var se = UnityEngine.Object.Instantiate(baseMod);
                se.name = "se_mead_moder";
                se.m_name = "Sailor's Favor";
                se.m_tooltip = "The winds favor your sails.";
                se.m_staminaRegenMultiplier = 1f;
                se.m_eitrRegenMultiplier = 1f;
                se.m_addMaxCarryWeight = 0f;
                se.m_speedModifier = 0f;
                se.m_ttl = 600f;

                _seModer = new CustomStatusEffect(se, fixReference: false);
                ItemManager.Instance.AddStatusEffect(_seModer);
            }

            // dowser (Wishbone) status
            {
                // The enclosing bare block only scopes these local variables. The vanilla Wishbone
                // effect supplies just the icon.
                var seWish = ObjectDB.instance.GetStatusEffect("Wishbone".GetStableHashCode());
                // A fresh SE_Stats with only icon, names and a 300-second lifetime set. None of
                // the vanilla Wishbone effect's fields other than the icon are copied.
                var seDow = ScriptableObject.CreateInstance<SE_Stats>();
                seDow.m_icon = seWish.m_icon;
                seDow.name = "se_wishbone";
                seDow.m_name = "Dowsing Spirit";
                seDow.m_ttl = 300f;
                _seWishbone = new CustomStatusEffect(seDow, fixReference: false);
                ItemManager.Instance.AddStatusEffect(_seWishbone);
            }
        }

        /// <summary>
        /// Unsubscribes itself from PrefabManager.OnPrefabsRegistered in the finally block, so it
        /// runs at most once per subscription even when it fails. It needs ObjectDB and the vanilla
        /// prefabs named below to exist when it runs.
        /// </summary>
        public static void AddCustomDrinks()
        {
            try
            {

                // Must run first, because every item below reads a status-effect field that this
                // call assigns.
                LoadDrinkStatuses();

                // The tasty mead's shared data supplies the ammo type copied onto most finished
                // drinks.
                ItemDrop mead = PrefabManager.Instance.GetPrefab("MeadTasty").GetComponent<ItemDrop>();

                //mush
                string mJoy = "MushJoy";
                string mJoyItem = "MeadBaseTasty";
                // Cauldron recipe at station level 1 yielding one mush. CustomItem clones the
                // named vanilla base prefab and then applies this config.
                var conmJoy = new ItemConfig
                {
                    Description = "A fragrant blend of blossoms and honey, ready to ferment into fine flower wine.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "Dandelion", Amount = 5 },
                        new RequirementConfig { Item = "GreydwarfEye", Amount = 5 },
                        new RequirementConfig { Item = "Thistle", Amount = 5 },
                        new RequirementConfig { Item = "Honey", Amount = 5 }
                    }
                };
                CustomItem joymushItem = new CustomItem(mJoy, mJoyItem, conmJoy);
                joymushItem.ItemDrop.m_itemData.m_shared.m_name = "Flower Mush";
                // Consuming the mush itself also applies Joy, which IsAlcoholEffect counts as
                // alcohol.
                joymushItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _joy.StatusEffect;
                ItemManager.Instance.AddItem(joymushItem);

                //joywine
                string eJoyWine = "JoyWine";
                string eJoyWineItem = "BarleyWine";
                // The finished drink's recipe has an empty crafting station and asks for one
                // SledgeCheat. The normal way to obtain it is the fermenter conversion registered
                // below.
                var conJoyWine = new ItemConfig
                {
                    Description = "Sweet wine steeped with meadow blooms, light and fragrant as a spring breeze.",
                    Amount = 20,
                    CraftingStation = "",
                    MinStationLevel = 1,

                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "SledgeCheat", Amount = 1 }
                    }
                };
                CustomItem JoyWineItem = new CustomItem(eJoyWine, eJoyWineItem, conJoyWine);
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_name = "Flower Wine";
                // Forces the item type to consumable, copies MeadTasty's ammo type and sets the
                // drink emote so the item is used like a mead.
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_ammoType = mead.m_itemData.m_shared.m_ammoType;
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _joy.StatusEffect;
                // Stack size 20 holds two fermenter batches of 10.
                JoyWineItem.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                ItemManager.Instance.AddItem(JoyWineItem);

                // One Flower Mush placed in the fermenter yields ten Flower Wine. FromItem and
                // ToItem must match the CustomItem names above exactly.
                FermenterConversionConfig confermentJoy = new()
                {
                    FromItem = "MushJoy",
                    ToItem = "JoyWine",
                    ProducedItems = 10
                };
                CustomItemConversion conversionJoy = new(confermentJoy);
                ItemManager.Instance.AddItemConversion(conversionJoy);

                //fire
                StatusEffect burning = ObjectDB.instance.GetStatusEffect("Burning".GetStableHashCode());
                // The mush and the brew both apply the vanilla Burning effect looked up just
                // above. That effect is not one of the four alcohol effects, so these items never
                // start the drunk escalation.
                string mFire = "MeadBaseFire";
                string mFireItem = "MeadBaseTamer";
                var conmFire = new ItemConfig
                {
                    Description = "It smells of sulfur and bad decisions.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "Honey", Amount = 5 },
                        new RequirementConfig { Item = "SurtlingCore", Amount = 2 },
                        new RequirementConfig { Item = "Coal", Amount = 5 }
                    }
                };
                CustomItem mfireItem = new CustomItem(mFire, mFireItem, conmFire);
                mfireItem.ItemDrop.m_itemData.m_shared.m_name = "Surtling Mash";
                // Burning is a vanilla effect, so no custom status effect is created for this
                // drink.
                mfireItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = burning;
                ItemManager.Instance.AddItem(mfireItem);

                //surtling
                string eSurt = "SurtlingBrew";
                string eSurtItem = "MeadTamer";
                var conSurt = new ItemConfig
                {
                    Description = "It has a firey kick.",
                    Amount = 20,
                    CraftingStation = "",
                    MinStationLevel = 1,

                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "SledgeCheat", Amount = 1 }
                    }
                };
                // Clones MeadTamer and sets the same consumable, ammo-type and drink-emote fields
                // as Flower Wine.
                CustomItem surtItem = new CustomItem(eSurt, eSurtItem, conSurt);
                surtItem.ItemDrop.m_itemData.m_shared.m_name = "Surtling Brew";
                surtItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                surtItem.ItemDrop.m_itemData.m_shared.m_ammoType = mead.m_itemData.m_shared.m_ammoType;
                surtItem.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                surtItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = burning;
                surtItem.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                ItemManager.Instance.AddItem(surtItem);

                // One Surtling Mash yields ten Surtling Brew.
                FermenterConversionConfig confermentSurt = new()
                {
                    FromItem = "MeadBaseFire",
                    ToItem = "SurtlingBrew",
                    ProducedItems = 10
                };
                CustomItemConversion conversionSurt = new(confermentSurt);
                ItemManager.Instance.AddItemConversion(conversionSurt);

                // swamp
                string mSwamp = "MushSwamp";
                string mSwampItem = "MeadBaseTasty";
                var conmSwamp = new ItemConfig
                {
                    Description = "Mushroom mash from the swamp, awaiting the fermenter’s magic.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "Pukeberries", Amount = 2 },
                        new RequirementConfig { Item = "Ooze", Amount = 2 },
                        new RequirementConfig { Item = "Dandelion", Amount = 5 }
                    }
                };
                CustomItem mswampItem = new CustomItem(mSwamp, mSwampItem, conmSwamp);
                mswampItem.ItemDrop.m_itemData.m_shared.m_name = "Swamp Mush";
                // Poozy counts as alcohol, so eating the mush can also trigger drunkenness.
                mswampItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _poozy.StatusEffect;
                ItemManager.Instance.AddItem(mswampItem);

                //beer swamp
                string eBeerSwamp = "BeerSwamp";
                string BeerSwampItem = "Tankard";
                // This config sets no crafting station or station level and asks for two
                // SledgeCheat. It clones the vanilla Tankard.
                var conBeerSwamp = new ItemConfig
                {
                    Description = "Bitter swamp-mushroom brew, fills you with a sinking sensation if your guts are strong enough to keep it down",
                    Amount = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "SledgeCheat", Amount = 2 }
                    }
                };
                CustomItem BeerSwampItm = new CustomItem(eBeerSwamp, BeerSwampItem, conBeerSwamp);
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_name = "Poozle";
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_ammoType = mead.m_itemData.m_shared.m_ammoType;
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _poozy.StatusEffect;
                // Stacks to 30, unlike the 20 used for the other finished drinks.
                BeerSwampItm.ItemDrop.m_itemData.m_shared.m_maxStackSize = 30;
                ItemManager.Instance.AddItem(BeerSwampItm);

                // One Swamp Mush yields ten Poozle.
                FermenterConversionConfig confermentSwamp = new()
                {
                    FromItem = "MushSwamp",
                    ToItem = "BeerSwamp",
                    ProducedItems = 10
                };
                CustomItemConversion conversionSwamp = new(confermentSwamp);
                ItemManager.Instance.AddItemConversion(conversionSwamp);

                //forest
                string mForest = "MushForest";
                string mForestItem = "MeadBaseTasty";
                var conmForest = new ItemConfig
                {
                    Description = "Pine-tipped barley wort, needing time to become hearty forest beer.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "Thistle", Amount = 5 },
                        new RequirementConfig { Item = "Mushroom", Amount = 5 }
                    }
                };
                CustomItem mforestItem = new CustomItem(mForest, mForestItem, conmForest);
                mforestItem.ItemDrop.m_itemData.m_shared.m_name = "Forest Mush";
                // Musty counts as alcohol, so this mush can also trigger the drunk escalation.
                mforestItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _musty.StatusEffect;
                ItemManager.Instance.AddItem(mforestItem);

                // Flower Wine is added to the serving tray under "Mead" here, after the forest
                // mush, so an exception in the forest-mush setup would skip it.
                AddToServingTray(JoyWineItem, "Mead");

                //beer forest
                string eBeerForest = "BeerForest";
                string BeerForestItem = "MeadTasty";
                var conBeerForest = new ItemConfig
                {
                    Description = "Hearty ale with pine and barley, best after a long hunt in the wilds.",
                    Amount = 20,
                    CraftingStation = "",
                    MinStationLevel = 1,

                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig { Item = "SledgeCheat", Amount = 1 }
                    }
                };
                // Clones MeadTasty itself, so the copied ammo type already matches its base
                // prefab.
                CustomItem BeerForestItm = new CustomItem(eBeerForest, BeerForestItem, conBeerForest);
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_name = "Musky Beer";
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_ammoType = mead.m_itemData.m_shared.m_ammoType;
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _musty.StatusEffect;
                BeerForestItm.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                ItemManager.Instance.AddItem(BeerForestItm);

                // One Forest Mush yields ten Musky Beer.
                FermenterConversionConfig confermentForest = new()
                {
                    FromItem = "MushForest",
                    ToItem = "BeerForest",
                    ProducedItems = 10
                };
                CustomItemConversion conversionForest = new(confermentForest);
                ItemManager.Instance.AddItemConversion(conversionForest);

                // The second argument is the same "Mead" category used for every serving-tray call
                // in this method.
                AddToServingTray(BeerForestItm, "Mead");

                // Spirit mush
                string mSpirit = "MushWyrmwood";
                string mSpiritItem = "MeadBaseTasty";
                // The only mush that names its station through the CraftingStations constant. Ten
                // Pukeberries, five NeckTail, five Honey and one Guck make one mush.
                var conMushSpirit = new ItemConfig
                {
                    Description = "Thistle-bitten mush, steeped for the green fairy.",
                    Amount = 1,
                    CraftingStation = CraftingStations.MeadKetill,
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
						new RequirementConfig { Item = "Pukeberries",  Amount = 10 },
						new RequirementConfig { Item = "NeckTail",     Amount = 5 },
						new RequirementConfig { Item = "Honey",        Amount = 5 },
						new RequirementConfig { Item = "Guck",         Amount = 1 }
                    }
                };

                // Sets no consume effect, so eating the mush applies whatever effect the cloned
                // MeadBaseTasty prefab carries. The description is written straight to shared data
                // as well as through the config.
                var mushSpirit = new CustomItem(mSpirit, mSpiritItem, conMushSpirit);
                mushSpirit.ItemDrop.m_itemData.m_shared.m_name = "Wyrmwood Mush";
                mushSpirit.ItemDrop.m_itemData.m_shared.m_description = "Bitter green spirit steeped in thistle and honey. Sip carefully.";
                ItemManager.Instance.AddItem(mushSpirit);

                // Spirit drink
                string eSpirit = "WyrmwoodSpirit";
                string eSpiritItem = "MeadSwimmer";
                // This config defines no requirements, so the fermenter conversion below is the
                // only source the shown code sets up.
                var cfgSpirit = new ItemConfig
                {
                    Description = "Bitter green spirit steeped in thistle and honey. Sip carefully.",
                    Amount = 20,
                    CraftingStation = "",
                    MinStationLevel = 1,

                };

                var spiritWine = new CustomItem(eSpirit, eSpiritItem, cfgSpirit);
                spiritWine.ItemDrop.m_itemData.m_shared.m_name = "Wyrmwood Spirit";
                spiritWine.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                spiritWine.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                // Applies Wasted directly instead of going through the postfix's escalation.
                // Wasted is not an alcohol effect in IsAlcoholEffect, so drinking this neither
                // rolls for nor upgrades drunkenness.
                spiritWine.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _verydrunk.StatusEffect;
                spiritWine.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                // The conversion registered after this call names Station as "fermenter"
                // explicitly, while the other conversions leave it unset.
                ItemManager.Instance.AddItem(spiritWine);

                // Conversion: Mush -> Spirit 
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
                {
                    FromItem = "MushWyrmwood",
                    ToItem = "WyrmwoodSpirit",
                    ProducedItems = 10,
                    Station = "fermenter"
                }));

                // Registered after its conversion, so a failure in the conversion skips the tray
                // entry.
                AddToServingTray(spiritWine, "Mead");

                // Rolled Thistle
                var thistleConfig = new ItemConfig
                {
                    Name = "Rolled Thistle",
                    Description = "rolled up thistle",
                    CraftingStation = "piece_workbench",
                    MinStationLevel = 2,
                    Requirements = new RequirementConfig[]
                    {
                new RequirementConfig { Item = "Thistle", Amount = 3 },
                new RequirementConfig { Item = "Floam", Amount = 1 }
                    }

                };
                // Cloned from the vanilla Thistle prefab and given the name "RolledThistle", which
                // the thistle postfix checks against the drop prefab name.
                var rolledThistle = new CustomItem("RolledThistle", "Thistle", thistleConfig);
                // Setting the type to consumable lets the player eat it. Its weight of 0.5 and
                // stack size of 20 override the cloned thistle's values.
                rolledThistle.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                rolledThistle.ItemDrop.m_itemData.m_shared.m_name = "Rolled Thistle";
                rolledThistle.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                rolledThistle.ItemDrop.m_itemData.m_shared.m_weight = 0.5f;
                // Applies the Thistled slowdown. The food and Rested timer changes happen in the
                // thistle postfix, not in the status effect.
                rolledThistle.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _smokedthistle.StatusEffect;
                ItemManager.Instance.AddItem(rolledThistle);

                // ==== MUSH ====
                string mWayAle = "MushWayfinder";
                string mWayAleItem = "MeadBaseSwimmer";
                // One mush from ten Greydwarf eyes, one Gloam and five honey, cloned from
                // MeadBaseSwimmer. No consume effect is set here.
                var conmWayAle = new ItemConfig
                {
                    Description = "A swirl of blue eyes and honey, waiting to find the wind.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
            new RequirementConfig { Item = "GreydwarfEye", Amount = 10 },
            new RequirementConfig { Item = "Gloam", Amount = 1 },
            new RequirementConfig { Item = "Honey", Amount = 5 }
                    }
                };
                var mWayAleItm = new CustomItem(mWayAle, mWayAleItem, conmWayAle);
                mWayAleItm.ItemDrop.m_itemData.m_shared.m_name = "Wayfinder's Mead Base";
                ItemManager.Instance.AddItem(mWayAleItm);

                // ==== FINAL ====
                string eModerAle = "MeadModer";
                string eModerAleItem = "MeadLightfoot";
                var conModerAle = new ItemConfig
                {
                    Description = "It grants even a novice the instincts of an expert sailor.",
                    Amount = 20,
                    CraftingStation = "",
                    Requirements = new RequirementConfig[]
                    {
            new RequirementConfig { Item = "SledgeCheat", Amount = 1 }
                    }
                };
                // Cloned from MeadLightfoot. No ammo type is copied, unlike Flower Wine and the
                // beers.
                var moderAle = new CustomItem(eModerAle, eModerAleItem, conModerAle);
                moderAle.ItemDrop.m_itemData.m_shared.m_name = "Wayfinder's Brew";
                moderAle.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                moderAle.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                // Null when the GP_Moder template was unavailable, in which case the item is still
                // registered but applies no effect.
                moderAle.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _seModer?.StatusEffect; // Sailor's Favor SE
                moderAle.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                // The fermenter conversion that follows turns one Wayfinder mush into ten
                // Wayfinder's Brew, and the brew is then added to the serving tray.
                ItemManager.Instance.AddItem(moderAle);

                // ==== FERMENT (10) ====
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
                {
                    FromItem = "MushWayfinder",
                    ToItem = "MeadModer",
                    ProducedItems = 10
                }));

                // Serving tray, same as others
                AddToServingTray(moderAle, "Mead");

                // ==== MUSH ====
                string mDowseAle = "MushDowser";
                string mDowseAleItem = "MeadBaseLightFoot";
                // Cauldron recipe consuming one CryptKey, five honey and ten bone fragments,
                // cloned from MeadBaseLightFoot.
                var conmDowseAle = new ItemConfig
                {
                    Description = "A dead man's key. The bones of a pirate. A bit of honey to dilute the horror of the pot.",
                    Amount = 1,
                    CraftingStation = "piece_MeadCauldron",
                    MinStationLevel = 1,
                    Requirements = new RequirementConfig[]
                    {
            new RequirementConfig { Item = "CryptKey", Amount = 1 },
                    new RequirementConfig { Item = "Honey", Amount = 5 },
                    new RequirementConfig { Item = "BoneFragments",   Amount = 10 }
            }
                };
                var mDowseAleItm = new CustomItem(mDowseAle, mDowseAleItem, conmDowseAle);
                mDowseAleItm.ItemDrop.m_itemData.m_shared.m_name = "Dead Man Ale Base";
                ItemManager.Instance.AddItem(mDowseAleItm);

                // ==== FINAL ====
                string eWishboneAle = "MeadWishbone";
                string eWishboneAleItem = "MeadEitrLingering";
                var conWishboneAle = new ItemConfig
                {
                    Description = "A heavy, metallic liquid. It causes your blood to pulse when standing over secret treasures.",
                    Amount = 20,
                    CraftingStation = "",
                    Requirements = new RequirementConfig[]
                    {
            new RequirementConfig { Item = "SledgeCheat", Amount = 1 }
                    }
                };
                // Cloned from MeadEitrLingering and given the Dowsing Spirit effect, which carries
                // only an icon, names and a 300-second lifetime.
                var WishboneAle = new CustomItem(eWishboneAle, eWishboneAleItem, conWishboneAle);
                WishboneAle.ItemDrop.m_itemData.m_shared.m_name = "Dead Man's Ale";
                WishboneAle.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                WishboneAle.ItemDrop.m_itemData.m_shared.m_attack.m_attackAnimation = "emote_drink";
                WishboneAle.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = _seWishbone?.StatusEffect; // Dowsing Spirit SE
                WishboneAle.ItemDrop.m_itemData.m_shared.m_maxStackSize = 20;
                // As with the Wayfinder brew, a fermenter conversion from one MushDowser to ten
                // MeadWishbone follows, then the serving-tray entry.
                ItemManager.Instance.AddItem(WishboneAle);

                // ==== FERMENT (10) ====
                ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
                {
                    FromItem = "MushDowser",
                    ToItem = "MeadWishbone",
                    ProducedItems = 10
                }));

                // Serving tray, same as others
                AddToServingTray(WishboneAle, "Mead");
            }
            catch (Exception ex)
            {
                // The fixed message is always logged. The exception text is added only in debug
                // mode, and whatever registered before the failure stays registered.
                ZLog.LogError("error renrozo custom materials");
                if (VRPMod.DebugMode()) ZLog.LogError(ex.Message);
            }
            finally
            {
                // Runs on success and on failure alike, so later prefab registrations do not call
                // this method again.
                PrefabManager.OnPrefabsRegistered -= AddCustomDrinks;
            }
        }

		// reapplies drunk effects
		[HarmonyPatch(typeof(Player), "ConsumeItem")]
		private static class RENROZO_DrunkOnConsume
		{
			/// <summary>
			/// Harmony postfix that runs after the game's own consume logic. __result is false when
			/// consumption did not happen, and the method then returns without changes.
			/// </summary>
			private static void Postfix(Player __instance, ItemDrop.ItemData item, ref bool __result)
			{
				if (!__result || item == null) return;
				// Only the client that owns the player's network view applies the effects, so
				// other peers running the same patch do nothing.
				if (__instance?.m_nview == null || !__instance.m_nview.IsOwner()) return;

				// check to see if alcohol
				var se = item.m_shared?.m_consumeStatusEffect;
				// Gates escalation on the consumed item's effect being one of the four alcohol
				// effects. Items with no consume effect also return here.
				if (se == null || !IsAlcoholEffect(se)) return;

				var sem = __instance.GetSEMan();
				// The three branches below are checked strongest first. Already wasted: Wasted's
				// timer is reset. Drunk: Drunk is replaced by Wasted. Neither: a chance roll
				// decides whether Drunk starts.
				if (sem == null) return;

				// Escalation:
				if (sem.HaveStatusEffect(VeryDrunkHash))
				{
					// Refresh Very 
					sem.AddStatusEffect(VeryDrunkHash, resetTime: true);
					// Returning here keeps a wasted player from also rolling for or stacking the
					// milder Drunk effect.
					return;
				}

				if (sem.HaveStatusEffect(DrunkHash))
				{
					// Upgrade sequence: remove first (so ttl/time clean), then add Very
					sem.RemoveStatusEffect(DrunkHash, quiet: false);
					// Drunk is removed before Wasted is added, so the player never holds both
					// effects at once.
					sem.AddStatusEffect(VeryDrunkHash, resetTime: true);
					return;
				}

				// Fresh pickup: roll chance
				float chance = Mathf.Clamp01(VRPMod._drunkChance?.Value ?? 0.05f);
				// The configured chance falls back to 0.05 when the config entry is null and is
				// clamped to the range 0 to 1. For example, a value of 0.05 passes when
				// Random.value is at most 0.05, about one drink in twenty; a value of 1.5 clamps
				// to 1, so every drink passes.
				if (UnityEngine.Random.value <= chance)
				{
					// Only the first stage is granted by chance. The next alcohol drink consumed
					// while Drunk is active upgrades it to Wasted without another roll.
					sem.AddStatusEffect(DrunkHash, resetTime: true);
				}
			}
		}

        /// <summary>
        /// A second postfix on the same method. Harmony runs both, and neither depends on the
        /// other's result.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        private static class RENROZO_RolledThistle_Consume
        {
            static void Postfix(Player __instance, ItemDrop.ItemData item, ref bool __result)
            {
                // Skips failed consumption and any missing player or item.
                if (!__result || __instance == null || item == null) return;
                if (__instance.m_nview == null || !__instance.m_nview.IsOwner()) return;


                // Matches either the drop prefab name or the shared display name against
                // "RolledThistle" with an exact ordinal comparison.
                bool isThistle = (item.m_dropPrefab && item.m_dropPrefab.name == "RolledThistle")
                                 || string.Equals(item.m_shared?.m_name, "RolledThistle", StringComparison.Ordinal);

                if (isThistle)
                {
                    // Multiplies each active food's remaining timer by 0.5. For example, a food
                    // with 600 left drops to 300.
                    for (int i = 0; i < __instance.m_foods.Count; i++)
                        __instance.m_foods[i].m_time *= 0.5f;

                    // extends Rested a little if present
                    var rested = __instance.m_seman.GetStatusEffect("Rested".GetStableHashCode());

                    // If the vanilla Rested effect is active, 5 is subtracted from its m_time.
                    // Otherwise nothing changes, and the note below is logged only in debug mode.
                    if (rested != null)
                    {
                        rested.m_time -= 5f;
                    }
                    else
                    {
                        if (VRPMod.DebugMode()) ZLog.Log("[RENROZO:Thistle] Rested not present; nothing to double");
                    }
                }
            }
        }
    }
}
