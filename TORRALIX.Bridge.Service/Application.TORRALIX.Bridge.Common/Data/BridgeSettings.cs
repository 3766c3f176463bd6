/*
 * Service settings stored in "service_settings.json". They hold the web-host options (port, HTTPS,
 * web content, certificate subject, auto-start mode, host binding) and three nested models for
 * host, local bridge and join. The constructor watches each model's Changed stream and re-raises
 * PropertyChanged for the parent property, so observers of the settings see edits made inside a
 * child model. TryGetCertificate finds the HTTPS certificate in the platform certificate store by
 * matching CertificateSubject.
 */
using System.Reactive.Linq;
using System.Text.Json.Serialization;

using System.Security.Cryptography.X509Certificates;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Bridge.Service.Data;
using Application.TORRALIX.Common;

using ReactiveUI;

namespace Application.TORRALIX.Bridge.Common.Data
{
    public class BridgeSettings : ApplicationSettings, Web.TORRALIX.Common.Data.IWebApplicationSettings
    {
        private const string SETTINGS_FILE_NAME = @"service_settings.json";

        private int
            port;

        private bool
            useHttps;

        private bool
            enableWebContent;

        private string
            certificateSubject;

        private AutoStartMode
            autoStartMode;

        private string
            hostBinding;

        public BridgeSettings()
        {
            // The models must be assigned before the subscriptions below, because WhenAnyValue
            // emits the current value at once and Select(x => x.Changed) would fail on a null
            // model.
            HostModel = new HostModel();
            LocalModel = new BridgeModel();
            JoinModel = new ConnectionModel();

            // WhenAnyValue emits the current model and each replacement. Switch drops the previous
            // model's Changed stream, so only the model currently assigned is forwarded. The
            // subscription is registered with this object's disposables.
            this.WhenAnyValue(x => x.HostModel).Select(x => x.Changed).Switch().Subscribe(_ => OnHostModelChanged(HostModel)).AddToDisposables(this);
            this.WhenAnyValue(x => x.LocalModel).Select(x => x.Changed).Switch().Subscribe(_ => OnLocalModelChanged(LocalModel)).AddToDisposables(this);
            this.WhenAnyValue(x => x.JoinModel).Select(x => x.Changed).Switch().Subscribe(_ => OnJoinModelChanged(JoinModel)).AddToDisposables(this);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public int Port
        {
            get => port;
            // RaiseAndSetIfChanged stores the value and raises a notification only when it differs
            // from the current field value.
            set => this.RaiseAndSetIfChanged(ref port,
                                             value);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool UseHttps
        {
            get => useHttps;
            set => this.RaiseAndSetIfChanged(ref useHttps,
                                             value);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool EnableWebContent
        {
            get => enableWebContent;
            set => this.RaiseAndSetIfChanged(ref enableWebContent,
                                             value);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string CertificateSubject
        {
            get => certificateSubject;
            set => this.RaiseAndSetIfChanged(ref certificateSubject,
                                             value);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public AutoStartMode AutoStartMode
        {
            get => autoStartMode;
            set => this.RaiseAndSetIfChanged(ref autoStartMode,
                                             value);
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string HostBinding
        {
            get => hostBinding;
            set => this.RaiseAndSetIfChanged(ref hostBinding,
                                             value);
        }

        /// <summary>
        /// Looks in the "My" store for a certificate with the server-authentication key usage whose
        /// subject matches CertificateSubject. It returns true and the first such certificate, or
        /// false and null.
        /// </summary>
        public bool TryGetCertificate(out X509Certificate2 certificate)
        {
            const StoreName store = StoreName.My;
            // Windows uses the machine-wide store, and other platforms use the current user's
            // store.
            StoreLocation location = OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;

            using X509Store x509Store = new X509Store(store,
                                                      location);
            // OpenExistingOnly makes Open fail instead of creating the store when it does not
            // exist.
            x509Store.Open(OpenFlags.OpenExistingOnly);

            // Keeps only certificates with an enhanced key usage extension that lists the TLS
            // server authentication purpose. Certificates without that extension are excluded.
            IEnumerable<X509Certificate2> matching = x509Store.Certificates
                                                               .Where(x => x.Extensions
                                                                             .Where(extension => extension is X509EnhancedKeyUsageExtension)
                                                                             .Select(extension => (X509EnhancedKeyUsageExtension)extension)
                                                                             .Any(y =>
                                                                                  {
                                                                                      foreach (var usage in y.EnhancedKeyUsages)
                                                                                      {
                                                                                          if (usage.Value == "1.3.6.1.5.5.7.3.1")
                                                                                          {
                                                                                              return true;
                                                                                          }
                                                                                      }

                                                                                      return false;
                                                                                  }));

            // The stored Subject is lower-cased but not trimmed, while the configured subject is
            // lower-cased and trimmed. For example, " CN=Bridge.Local " matches a Subject of
            // "CN=bridge.local". A null CertificateSubject matches nothing. When several
            // certificates match, the first one is taken.
            certificate = matching.Where(x => x.Subject.ToLowerInvariant() == CertificateSubject?.ToLowerInvariant()?.Trim())
                                  .FirstOrDefault();

            // The using declaration also disposes the store if anything above throws.
            x509Store.Close();

            return certificate is not null;
        }

        public override string GetSettingsFileName()
        {
            return SETTINGS_FILE_NAME;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        [ReactiveUI.Fody.Helpers.Reactive]
        public HostModel HostModel { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive]
        public BridgeModel LocalModel { get; set; }
        [ReactiveUI.Fody.Helpers.Reactive]
        public ConnectionModel JoinModel { get; set; }

        /// <summary>
        /// The model reference has not changed, so this explicit notification is what makes
        /// bindings on HostModel refresh after a nested edit.
        /// </summary>
        private void OnHostModelChanged(HostModel model)
        {
            this.RaisePropertyChanged(nameof(HostModel));
        }

        private void OnLocalModelChanged(BridgeModel model)
        {
            this.RaisePropertyChanged(nameof(LocalModel));
        }

        private void OnJoinModelChanged(ConnectionModel model)
        {
            this.RaisePropertyChanged(nameof(JoinModel));
        }
    }
}
