/*
 * Collects the text shown for one API parameter from a single endpoint property. This is the
 * display name, falling back to the property name, the usage description, and the key,
 * optionality, example value and details from its ParameterAttribute.
 */
using System.ComponentModel;
using System.Reflection;
using Web.TORRALIX.Common.API;

namespace Application.TORRALIX.Bridge.Service.Api;

public sealed class ParameterDescription
{
	public string Key { get; init; }
	public string Name { get; init; }
	public bool IsOptional { get; init; }
	public string ExampleValue { get; init; }
	public string UseDescription { get; init; }
	public string ParameterDetails { get; init; }
	public PropertyInfo PropertyInfo { get; init; }

	public ParameterDescription( string baseUrl , PropertyInfo propertyInfo )
	{
		PropertyInfo = propertyInfo;
		Name = propertyInfo.GetCustomAttribute< DisplayNameAttribute >()?.DisplayName;
		if ( string.IsNullOrEmpty( Name ) )
			Name = propertyInfo.Name;
		UseDescription = propertyInfo.GetCustomAttribute< DescriptionAttribute >()?.Description;

		// The property must carry ParameterAttribute, which the caller's filter ensures; otherwise
		// reading Key throws.
		var parameterAttribute = propertyInfo.GetCustomAttribute< ParameterAttribute >();
		Key          = parameterAttribute.Key;
		IsOptional   = parameterAttribute.IsOptional;
		ExampleValue = parameterAttribute.ExampleValue;
		ParameterDetails = parameterAttribute?.Description;
	}
}
