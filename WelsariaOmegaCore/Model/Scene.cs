using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A scene: its link (the functions taking part) and the value each actuator takes, by function
	/// id and value index (1: on/off, level or position; 2: slats). Number is its KNX scene number
	/// (1-based), given by SceneDesigner.ApplyScenes; Catalog names the template it came from.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class Scene
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Catalog { get; set; }
		public int Number { get; set; }
		public Link Link { get; set; }
		public Dictionary<string, Dictionary<int, string>> ActuatorValues { get; set; } = new Dictionary<string, Dictionary<int, string>>();
	}
}
