// Stand-in for ReactiveUI.Fody.Helpers.ReactiveAttribute (ReactiveUI.Fody is not served by any registry here).
// The weaver in stubs/ReactiveUI.Fody turns each auto-property marked with it into a RaiseAndSetIfChanged property.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
