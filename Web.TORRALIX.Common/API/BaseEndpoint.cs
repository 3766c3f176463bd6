using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.API;

/// <summary>
/// An API endpoint tracking one property of <typeparamref name="T"/>: a GET answers its value, a POST sets the
/// endpoint's <see cref="ParameterAttribute"/> properties from the JSON body and calls <see cref="Invoke"/>.
/// </summary>
public abstract class BaseEndpoint<T> : IBaseEndpoint
	where T : INotifyPropertyChanged
{
	private readonly PropertyInfo[] m_parameters;
	private readonly object m_lock = new();

	protected T Subject { get; }

	public virtual bool HideValue => false;

	public DynamicValue DynamicValue { get; }

	/// <param name="subject">The object whose property the endpoint tracks.</param>
	/// <param name="property">The tracked property, either <c>x => x.Name</c> or <c>x => nameof(x.Name)</c>.</param>
	protected BaseEndpoint(T subject, Expression<Func<T, object>> property)
	{
		Subject = subject;
		DynamicValue = new DynamicValue(subject, GetPropertyName(property));
		// Public instance properties of the concrete endpoint type; each must accept a string,
		// since that is what SetValues assigns.
		m_parameters = GetType().GetProperties().Where(x => x.GetCustomAttribute<ParameterAttribute>() is not null).ToArray();
	}

	protected abstract void Invoke(ServiceResponse serviceResponse);

	public async Task GetAsync(HttpContext context)
	{
		ServiceResponse serviceResponse = new();
		serviceResponse.SetContent(DynamicValue.GetCurrentValue());
		await context.Response.WriteAsJsonAsync(serviceResponse);
	}

	public async Task PostAsync(HttpContext context)
	{
		Dictionary<string, object?>? values = null;
		try
		{
			// An empty or unreadable body throws JsonException; a body of null gives null. Either
			// way every parameter is set to null below.
			values = await JsonSerializer.DeserializeAsync<Dictionary<string, object?>>(context.Request.Body, JsonSerializerOptions.Web, context.RequestAborted);
		}
		catch (JsonException)
		{
			// A malformed body sets no parameter: the endpoint answers with its own error.
		}

		ServiceResponse serviceResponse = new();
		SetValues(serviceResponse, values);
		await context.Response.WriteAsJsonAsync(serviceResponse);
	}

	public void SetValues(ServiceResponse serviceResponse, IDictionary<string, object?>? values)
	{
		// Parameters are fields shared by all requests, so setting them and Invoke must not
		// interleave between requests.
		lock (m_lock)
		{
			foreach (PropertyInfo parameter in m_parameters)
			{
				string key = parameter.GetCustomAttribute<ParameterAttribute>()!.Key;
				// A key missing from the body sets the parameter to null, so no value carries over
				// from an earlier call.
				object? value = null;
				values?.TryGetValue(key, out value);
				// Body values arrive as JsonElement, whose ToString gives the text: {"value":
				// 5990} and {"value": "5990"} both set "5990".
				parameter.SetValue(this, value?.ToString());
			}

			Invoke(serviceResponse);
		}
	}

	private static string GetPropertyName(Expression<Func<T, object>> property)
	{
		// A value-type property in x => x.Name is boxed to object, which wraps the member in a
		// Convert node.
		Expression body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : property.Body;
		return body switch
		{
			MemberExpression member => member.Member.Name,
			ConstantExpression { Value: string name } => name,
			_ => throw new ArgumentException("The tracked property must be given as x => x.Name or x => nameof(x.Name).", nameof(property))
		};
	}
}
