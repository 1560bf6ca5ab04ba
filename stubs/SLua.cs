// Stand-in for SLua, the Lua binding that exposes marked classes to the game's Lua scripts: the attribute alone.
using System;

namespace SLua
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CustomLuaClassAttribute : Attribute
	{
	}
}
