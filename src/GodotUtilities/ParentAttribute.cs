using System;

namespace GodotUtilities;

/// <summary>
/// This attribute indicates that a private Node member should be assigned the value of its parent node.<br/>
/// The variable should be private and of a type derived from Node. 
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
public class ParentAttribute : Attribute
{
	/// <summary>
	/// This attribute indicates that a private Node member should be assigned the value of its parent node.<br/>
	/// The variable should be private and of a type derived from Node. 
	/// </summary>
	public ParentAttribute()
	{
	}
}
