// Stand-in for the ReactiveUI.Fody weaver, which no registry here serves.
// It rewrites the setter of each auto-property marked [Reactive], on a type that implements ReactiveUI.IReactiveObject,
// into this.RaiseAndSetIfChanged(ref <backing field>, value, "<Name>"). Other properties and types are left as they are.
using System.Collections.Generic;
using System.Linq;

using Fody;

using Mono.Cecil;
using Mono.Cecil.Cil;

public sealed class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods
            .Single(x => x.Name == "RaiseAndSetIfChanged" && x.Parameters.Count == 4));

        foreach (var type in ModuleDefinition.GetTypes().Where(IsReactiveObject))
        {
            // The published ReactiveUI.Fody weaver also rewrites properties marked
            // [ObservableAsProperty], but this stub looks only for [Reactive], so any other
            // attribute it would weave is left untouched here.
            foreach (var property in type.Properties.Where(x => x.GetMethod != null && x.SetMethod != null && x.CustomAttributes.Any(y => y.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
            {
                var backingField = type.Fields.SingleOrDefault(x => x.Name == $"<{property.Name}>k__BackingField");
                if (backingField == null)
                {
                    continue;
                }

                var method = new GenericInstanceMethod(raiseAndSetIfChanged);
                method.GenericArguments.Add(type);
                method.GenericArguments.Add(property.PropertyType);

                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, backingField);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, method);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
                WriteDebug($"[Reactive] {type.FullName}.{property.Name}");
            }
        }
    }

    private static bool IsReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(x => x.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
            {
                return true;
            }
        }

        return false;
    }
}
