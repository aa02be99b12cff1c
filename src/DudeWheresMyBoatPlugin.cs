/*
 * Places a pin on the game's minimap for every ship and cart in the world and keeps it at the
 * vehicle's current position. A coroutine started in Awake scans the world objects of five fixed
 * prefab names every UpdateInterval seconds and stores their IDs in a shared list. Update reads
 * that list every frame: it moves existing pins, drops pins whose object is gone or no longer
 * listed, and adds pins for new IDs. Pin icons are taken from the longship and cart build pieces
 * and added to the minimap's icon list once per minimap instance.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DudeWheresMyBoat
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.Minor)]
    public class DudeWheresMyBoatPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.elvotia.dudewheresmyboat";
        public const string PluginName = "DudeWheresMyBoat";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Static so the coroutine, Update and the static helpers share them; the null-forgiving
        /// initializers hold only until Awake binds them.
        /// </summary>
        public static ConfigEntry<bool> _Enabled = null!;
        public static ConfigEntry<bool> _TrackCarts = null!;
        public static ConfigEntry<bool> _TrackShips = null!;
        public static ConfigEntry<float> _UpdateInterval = null!;

        /// <summary>
        /// Pins currently on the minimap, keyed by world object ID, so each vehicle gets at most
        /// one pin.
        /// </summary>
        private static readonly Dictionary<ZDOID, Minimap.PinData> _activePins = new Dictionary<ZDOID, Minimap.PinData>();
        /// <summary>
        /// Written by the scan coroutine and read by Update each frame; both run on Unity's main
        /// thread.
        /// </summary>
        private static readonly List<ZDOID> _trackedZDOs = new List<ZDOID>();
        /// <summary>
        /// Icon3 stays as the fallback until RegisterCustomPins finds a piece icon.
        /// </summary>
        private static Minimap.PinType _shipPinType = Minimap.PinType.Icon3;
        private static Minimap.PinType _cartPinType = Minimap.PinType.Icon3;
        /// <summary>
        /// Reset when the minimap disappears, so icons are registered again on the next minimap
        /// instance.
        /// </summary>
        private static bool _pinsRegistered = false;
        private Coroutine? _trackerCoroutine;

        private void Awake()
        {
            _Enabled = Config.Bind("1 - General", "Enabled", true, "Enable tracking of ships and carts on the map");
            _TrackShips = Config.Bind("1 - General", "TrackShips", true, "Show ships on the map");
            _TrackCarts = Config.Bind("1 - General", "TrackCarts", true, "Show carts on the map");
            _UpdateInterval = Config.Bind("1 - General", "UpdateInterval", 3.0f, "Seconds between map pin updates");

            // With Enabled off at startup the coroutine is never started, so no scans run for this
            // component's lifetime even if Enabled is later turned on.
            if (!_Enabled.Value) return;
            _trackerCoroutine = StartCoroutine(TrackRoutine());
        }

        private void OnDestroy()
        {
            if (_trackerCoroutine != null)
            {
                StopCoroutine(_trackerCoroutine);
            }
            ClearPins();
        }

        private static void ClearPins()
        {
            // Without a minimap no pin can be removed, and the dictionary is left for Update to
            // clear.
            if (Minimap.instance == null) return;
            foreach (var pin in _activePins.Values)
            {
                Minimap.instance.RemovePin(pin);
            }
            _activePins.Clear();
        }

        private System.Collections.IEnumerator TrackRoutine()
        {
            while (true)
            {
                // The wait comes before the scan, so the first scan runs one interval after start;
                // the interval is reread on every loop.
                yield return new WaitForSeconds(_UpdateInterval.Value);
                // Uses continue rather than break so the loop survives periods with no world or
                // minimap loaded.
                if (!_Enabled.Value || ZDOMan.instance == null || Minimap.instance == null) continue;

                UpdateVehicleList();
            }
        }

        private void UpdateVehicleList()
        {
            var results = new List<ZDO>();

            if (_TrackShips.Value)
            {
                CollectPrefabZDOs("Karve", results);
                CollectPrefabZDOs("VikingShip", results);
                CollectPrefabZDOs("Raft", results);
                CollectPrefabZDOs("piece_harpoonlongboat", results);
            }

            if (_TrackCarts.Value)
            {
                CollectPrefabZDOs("Cart", results);
            }

            // Cleared and refilled in the same step; with both toggles off it ends empty and
            // Update removes every pin on the next frame.
            _trackedZDOs.Clear();
            foreach (var zdo in results)
            {
                if (zdo.IsValid())
                    _trackedZDOs.Add(zdo.m_uid);
            }
        }

        private void CollectPrefabZDOs(string prefabName, List<ZDO> results)
        {
            int iterator = 0;
            var tempList = new List<ZDO>();
            bool valid;
            // Repeats the call with the same iterator until it returns true, so each prefab's scan
            // finishes within this single coroutine step.
            do { valid = ZDOMan.instance.GetAllZDOsWithPrefabIterative(prefabName, tempList, ref iterator); } while (!valid);
            results.AddRange(tempList);
        }

        private void Update()
        {
            // Outside a loaded map the dictionary is emptied without calling RemovePin.
            if (Minimap.instance == null)
            {
                if (_activePins.Count > 0)
                {
                    _activePins.Clear();
                }
                _pinsRegistered = false;
                return;
            }

            if (!_Enabled.Value || ZDOMan.instance == null || ZNetScene.instance == null) return;

            if (!_pinsRegistered)
            {
                RegisterCustomPins();
                _pinsRegistered = true;
            }

            var pinsToRemove = new List<ZDOID>();

            foreach (var kvp in _activePins)
            {
                var uid = kvp.Key;
                var pinData = kvp.Value;

                // List.Contains is a linear search, so this check costs pins times tracked IDs per
                // frame.
                if (!_trackedZDOs.Contains(uid))
                {
                    pinsToRemove.Add(uid);
                    continue;
                }

                var zdo = ZDOMan.instance.GetZDO(uid);
                if (zdo == null || !zdo.IsValid())
                {
                    pinsToRemove.Add(uid);
                    continue;
                }

                pinData.m_pos = zdo.GetPosition();
            }

            // Removal is deferred to this loop because changing the dictionary while enumerating
            // it would throw.
            foreach (var uid in pinsToRemove)
            {
                Minimap.instance.RemovePin(_activePins[uid]);
                _activePins.Remove(uid);
            }

            foreach (var uid in _trackedZDOs)
            {
                if (!_activePins.ContainsKey(uid))
                {
                    var zdo = ZDOMan.instance.GetZDO(uid);
                    if (zdo != null && zdo.IsValid())
                    {
                        int prefab = zdo.GetPrefab();
                        string name = GetZDOName(zdo, prefab);
                        // The name and icon are picked from the prefab hash, not from anything
                        // stored on the object.
                        Minimap.PinType pinType = GetPinType(prefab);
                        
                        var pinData = Minimap.instance.AddPin(zdo.GetPosition(), pinType, name, false, false, 0, default(Splatform.PlatformUserID));
                        pinData.m_doubleSize = false;
                        _activePins[uid] = pinData;
                    }
                }
            }
        }

        private void RegisterCustomPins()
        {
            try
            {
                var longshipPiece = ZNetScene.instance.GetPrefab("VikingShip")?.GetComponent<Piece>();
                var cartPiece = ZNetScene.instance.GetPrefab("Cart")?.GetComponent<Piece>();

                if (longshipPiece?.m_icon != null)
                {
                    // The new type's value equals the current icon count, so it matches the index
                    // of the sprite appended next; with 20 icons, ships get type 20 and carts 21.
                    var type = (Minimap.PinType)Minimap.instance.m_icons.Count;
                    Minimap.instance.m_icons.Add(new Minimap.SpriteData { m_name = type, m_icon = longshipPiece.m_icon });
                    _shipPinType = type;
                }

                if (cartPiece?.m_icon != null)
                {
                    var type = (Minimap.PinType)Minimap.instance.m_icons.Count;
                    Minimap.instance.m_icons.Add(new Minimap.SpriteData { m_name = type, m_icon = cartPiece.m_icon });
                    _cartPinType = type;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Failed to register custom native pins: {ex.Message}");
            }
        }

        private static Minimap.PinType GetPinType(int prefabHash)
        {
            // Every hash other than the cart's gets the ship icon.
            if (prefabHash == "Cart".GetStableHashCode()) return _cartPinType;
            return _shipPinType;
        }

        private static string GetZDOName(ZDO zdo, int prefabHash)
        {
            if (prefabHash == "Karve".GetStableHashCode()) return "Karve";
            if (prefabHash == "VikingShip".GetStableHashCode()) return "Longship";
            if (prefabHash == "Raft".GetStableHashCode()) return "Raft";
            if (prefabHash == "Cart".GetStableHashCode()) return "Cart";
            if (prefabHash == "piece_harpoonlongboat".GetStableHashCode()) return "Harpoon Longboat";
            // Returned for any hash that matches none of the five names above.
            return "Vessel";
        }
    }
}
