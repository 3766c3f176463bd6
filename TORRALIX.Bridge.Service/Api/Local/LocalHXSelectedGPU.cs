/*
 * GET/POST endpoint that selects the local HX GPU by name. It accepts only names found in
 * ProxyHXTestService.GPUList and writes the choice to BridgeSettings.LocalModel, a BridgeModel
 * rather than the join ConnectionModel.
 */
using System.ComponentModel;
using System.Linq;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;
using ReactiveUI;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Bridge.Common.Services;

namespace Application.TORRALIX.Bridge.Service.Api.Local
{
	[Get("local/hx_gpu")]
	[Post("local/hx_gpu")]
	[DisplayName("Local HX GPU")]
	[Description("Get or set the local HX GPU. Will always return the current local HX GPU.")]
	public sealed class LocalHXSelectedGPU : BaseEndpoint<BridgeModel>
	{
		private readonly ProxyHXTestService m_proxyHXTestService;

		public LocalHXSelectedGPU(ProxyHXTestService proxyHXTestService, BridgeSettings subject) : base(subject.LocalModel, x => nameof(x.SelectedGPU))
		{
			m_proxyHXTestService = proxyHXTestService;
		}

		[DisplayName("HX GPU")]
		[Parameter("value", false, "Auto", "The name of the GPU. Use 'Auto' to automatically select a GPU.")]
		[Description("When provided on a POST request, the local HX GPU will be set.")]
		public string HXSelectedGPU { get; set; }

		protected override void Invoke(ServiceResponse serviceResponse)
		{
			var value = HXSelectedGPU?.ToUpperInvariant();
			var validateValue = string.IsNullOrEmpty(value) is false;
			// Both sides are upper-cased invariantly, so "auto" matches a listed "Auto". The lazy
			// Select is only enumerated inside Contains.
			var gpuList = m_proxyHXTestService.GPUList?.Select(x => x.ToUpperInvariant());

			if (validateValue && gpuList is not null && gpuList.Contains(value))
			{
				// The value is stored with the caller's own casing, not the upper-cased copy used
				// for matching.
				Subject.SelectedGPU = HXSelectedGPU!;
				serviceResponse.SetContent(Subject.SelectedGPU);
			}
			else if (gpuList is not null)
			{
				serviceResponse.SetContentAndError(Subject.SelectedGPU, $"'{HXSelectedGPU}' is not a known GPU or is null or empty.");
			}
			else
			{
				serviceResponse.SetContentAndError(Subject.SelectedGPU, $"Failed to obtain GPU list.");
			}
		}
	}
}
