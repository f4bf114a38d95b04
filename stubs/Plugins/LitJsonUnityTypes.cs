// Replacement for the Unity build of the LitJson plug-in's engine-type support: lets JsonMapper save a Vector3 as
// its plain x, y, z fields (its computed members, such as normalized, would otherwise be walked without end).
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;

static class LitJsonUnityTypes
{
	[ModuleInitializer]
	internal static void Register()
	{
		JsonMapper.RegisterExporter<Vector3>((v, w) => {
			w.WriteObjectStart();
			w.WritePropertyName("x"); w.Write(v.x);
			w.WritePropertyName("y"); w.Write(v.y);
			w.WritePropertyName("z"); w.Write(v.z);
			w.WriteObjectEnd();
		});
	}
}
