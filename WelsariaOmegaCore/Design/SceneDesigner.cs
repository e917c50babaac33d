using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Values an actuator takes in a scene, by its main datapoint type: Switch (1: 0/1), Dimmer
	/// (1: level 0-100), FloatValue (1: value), SlidingBlind and SlideInvert (1: position),
	/// SlidingBlindAndSlats (1: position, 2: slats).
	/// </summary>
	public enum SceneValueType
	{
		None,
		Switch,
		Dimmer,
		FloatValue,
		SlidingBlind,
		SlidingBlindAndSlats,
		SlideInvert
	}

	/// <summary>
	/// Scenes: their numbers and the values their actuators take.
	/// </summary>
	public static class SceneDesigner
	{
		public static SceneValueType GetSceneValueType(IFunction function)
		{
			if (function == null || function.Direction == FunctionDirection.Input)
			{
				return SceneValueType.None;
			}
			var abbrevs = function.GetDatapoints().Select(d => d.MainCC.Abbrev).ToList();
			if (abbrevs.Contains("SLATS"))
			{
				return SceneValueType.SlidingBlindAndSlats;
			}
			if (abbrevs.Contains("INV"))
			{
				return SceneValueType.SlideInvert;
			}
			if (abbrevs.Contains("BLIND"))
			{
				return SceneValueType.SlidingBlind;
			}
			if (abbrevs.Contains("DIM"))
			{
				return SceneValueType.Dimmer;
			}
			if (abbrevs.Contains("FLOAT"))
			{
				return SceneValueType.FloatValue;
			}
			return abbrevs.Contains("SW") ? SceneValueType.Switch : SceneValueType.None;
		}

		public static SceneValueType GetSceneValueType(PowerDevice device)
		{
			return GetSceneValueType((IFunction)device);
		}

		/// <summary>
		/// Sets value valueIndex (1 or 2) of the function in the scene.
		/// </summary>
		public static void SetActuatorValue(Scene scene, IFunction function, int valueIndex, string value)
		{
			if (!scene.ActuatorValues.TryGetValue(function.Id, out Dictionary<int, string> values))
			{
				values = new Dictionary<int, string>();
				scene.ActuatorValues[function.Id] = values;
			}
			values[valueIndex] = value;
			(scene.Link?.Domain?.GetRoot() as Installation)?.Save();
		}

		/// <summary>
		/// Numbers the installation's scenes 1, 2 ... in their order, each a scene link.
		/// </summary>
		public static void ApplyScenes(Installation installation)
		{
			int number = 1;
			foreach (Scene scene in installation.Scenes)
			{
				scene.Number = number++;
				if (scene.Link != null)
				{
					scene.Link.LinkType = LinkType.Scene;
					scene.Link.Scene = scene;
				}
			}
			installation.Save();
		}

		public static KnxSceneEngine CreateEngine(Scene scene)
		{
			return new KnxSceneEngine(scene);
		}

		/// <summary>
		/// The engine of the scene once its number is given.
		/// </summary>
		public static KnxSceneEngine ApplyKnxEngine(Scene scene)
		{
			if (scene.Number == 0)
			{
				var installation = scene.Link?.Domain?.GetRoot() as Installation;
				if (installation != null)
				{
					ApplyScenes(installation);
				}
			}
			return new KnxSceneEngine(scene);
		}
	}

	/// <summary>
	/// KNX scenes of one scene: an actuator stores a scene in one of its channel's scene slots, so a
	/// function takes part in as many scenes as its channel type has slots.
	/// </summary>
	public class KnxSceneEngine
	{
		private readonly Scene scene;

		public KnxSceneEngine(Scene scene)
		{
			this.scene = scene;
		}

		/// <summary>
		/// The scene's KNX number (1-based).
		/// </summary>
		public int GetNumber()
		{
			return scene.Number;
		}

		/// <summary>
		/// A destination with a free scene slot, or any source of the scene's datapoint.
		/// </summary>
		public bool IsValidSceneFunction(IFunction function)
		{
			if (function.Direction == FunctionDirection.Input)
			{
				return function.GetDatapoints().Any(d => d.MainCC.Abbrev == "SN");
			}
			return SceneDesigner.GetSceneValueType(function) != SceneValueType.None && !HasTooFewSceneSlots(function);
		}

		/// <summary>
		/// True when the function is already in as many scenes as its channel type has slots.
		/// </summary>
		public static bool HasTooFewSceneSlots(IFunction function)
		{
			int slots = function.Channel?.Type.SceneSlots ?? 0;
			int used = function.GetLinks().Count(l => l.LinkType == LinkType.Scene);
			return used >= slots;
		}

		/// <summary>
		/// Gives the function the scene preset of its channel type, so it answers scene telegrams.
		/// </summary>
		public static void PrepareForScene(IFunction function)
		{
			var preset = function.Channel?.Type.Presets.FirstOrDefault(p => p.IsScene);
			if (preset != null && function.PresetId != preset.Id)
			{
				BusFunctionDesigner.ApplyPreset(function, preset, null, true);
			}
		}
	}
}
