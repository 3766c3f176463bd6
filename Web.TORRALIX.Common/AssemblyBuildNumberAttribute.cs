/*
 * Declares an assembly-level attribute that carries an integer build number; the parameterless
 * constructor chains to the other with 0, and Value can only be set during construction.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
internal class AssemblyBuildNumber :
    Attribute
{
	#region properties
	public int Value { get; private set; }
	#endregion


	#region constructor
	//******************************************
	public AssemblyBuildNumber() : this(0)
	//******************************************
	{}


	//******************************************
	public AssemblyBuildNumber(int value)
	//******************************************
	{
		Value = value;
	}
	#endregion
}
