/*
 * Creates classes at runtime with Reflection.Emit. Each IPropertyDataInfo becomes a private field
 * named "_" plus the name, with a property that wraps it. By default the class derives from
 * PropertyObjectBase, whose GetProperty and SetProperty find these fields by that same "_" prefix.
 * All types are created in one dynamic module per builder, which is made on first use. A type is
 * also looked up by name there, so asking again for an existing name returns the earlier type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.ComponentModel;


using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.PropertyObject
{
    public class DynamicDataBuilder
    {
        public List<KeyValuePair<string,string>> lista = new List<KeyValuePair<string, string>>();

        public DynamicDataBuilder()
        {
            
        }

        /// <summary>
        /// Obtiene la instancia compartida de esta clase
        /// </summary>
        public static DynamicDataBuilder Instance = new DynamicDataBuilder();

        /// <summary>
        /// The module is created lazily and kept for the builder's lifetime. The shared Instance
        /// therefore puts every type it generates into a single module.
        /// </summary>
        private ModuleBuilder moduleBuilder;

        /// <summary>
        /// Crea una clase derivada de un tipo dado.
        /// </summary>
        /// <param name="propertyDataInfos"></param>
        /// <param name="objectType"></param>
        /// <param name="dataObjectName">The name of the Type that is going to be created, if null or empty an unique name is generated.</param>
        /// <returns></returns>
        public Type BuildDataObjectType(IEnumerable<IPropertyDataInfo> propertyDataInfos, string dataObjectName, Type objectType)
        {
            // When no name is given and a base type is supplied, the base's full name is used. For
            // example, two calls with base type Foo and no name both map to "Foo", so the second
            // call returns the first call's type even if its property list differs.
            if (string.IsNullOrWhiteSpace(dataObjectName))
            {
                if (objectType != null)
                {
                    dataObjectName = objectType.FullName;
                }
                else
                {
                    dataObjectName = Guid.NewGuid().ToString();
                }
            }

            // A null base type makes the generated type derive from PropertyObjectBase.
            if (objectType == null)
            {
                objectType = typeof(PropertyObjectBase);
            }

            // AssemblyBuilderAccess.Run keeps the dynamic assembly in memory only, so the
            // generated types can be used but never saved to disk.
            if(moduleBuilder == null)
            {
                AppDomain domain = AppDomain.CurrentDomain;
                AssemblyBuilder assemblyBuilder = domain.DefineDynamicAssembly(new AssemblyName("DynamicData"), AssemblyBuilderAccess.Run);
                this.moduleBuilder = assemblyBuilder.DefineDynamicModule("DataModule");
            }

            // The lookup is by name only. The property list passed in is ignored once a type with
            // that name exists.
            Type ty = moduleBuilder.GetType(dataObjectName);
            if (ty != null)
            {
                return ty;
            }

            const TypeAttributes defaultAttributes = TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit;

            // Every generated type declares IDynamicPropertyProvider and inherits its members from
            // the chosen base type. The default base, PropertyObjectBase, implements that
            // interface.
            TypeBuilder typeBuilder = moduleBuilder.DefineType(dataObjectName,
                defaultAttributes,
                objectType,
                new Type[] { typeof(IDynamicPropertyProvider) });

            MethodInfo getProvider = typeof(PropertyObjectBase).GetMethod("GetProperty", BindingFlags.Instance | BindingFlags.Public);
            MethodInfo setProvider = typeof(PropertyObjectBase).GetMethod("SetProperty", BindingFlags.Instance | BindingFlags.Public);

            foreach (var valor in propertyDataInfos)
            {
                // Spaces in the name become underscores. For example, "Area total" gives the field
                // "_Area_total" and the property "Area_total", and PropertyObjectBase.SetProperty
                // must then be called with "Area_total".
                string fieldName = valor.Name.Replace(' ', '_');

                FieldBuilder fb = typeBuilder.DefineField("_" + fieldName, valor.Type, FieldAttributes.Private);
                PropertyBuilder _propertyBuilder = typeBuilder.DefineProperty(fieldName, PropertyAttributes.HasDefault, valor.Type, null);

                MethodBuilder getMbGet = typeBuilder.DefineMethod("get_" + fieldName,
                    MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                    typeof(object), Type.EmptyTypes);

                ILGenerator ilGenerator= getMbGet.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldfld, fb);
                // The getter is declared to return object, so a value-type field such as an int is
                // boxed before it is returned. A reference-type field is returned as it is.
                if (valor.Type.IsValueType)
                {
                    ilGenerator.Emit(OpCodes.Box, valor.Type);
                }
                ilGenerator.Emit(OpCodes.Ret);

                _propertyBuilder.SetGetMethod(getMbGet);

                MethodBuilder setMbSet = typeBuilder.DefineMethod("set_" + fieldName,
                    MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                    typeof(void), new[] {typeof(object)});
                ilGenerator = setMbSet.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldarg_1);
                // The setter takes an object. For a value type, Unbox_Any converts it back to the
                // field's type and throws if the value is of another type.
                if (valor.Type.IsValueType)
                {
                    ilGenerator.Emit(OpCodes.Unbox_Any, valor.Type);
                }
                ilGenerator.Emit(OpCodes.Stfld, fb);
                ilGenerator.Emit(OpCodes.Ret);

                _propertyBuilder.SetSetMethod(setMbSet);


            }

            // CreateType completes the type, which then becomes visible to the
            // moduleBuilder.GetType lookup above for later calls.
            return typeBuilder.CreateType();
        }

        /// <summary>
        /// Genera el codigo necesario para notificar los cambios que se produzcan en un valor
        /// </summary>
        /// <param name="typeBuilder"></param>
        /// <returns></returns>
        private static MethodBuilder GenerateILForINotifyPropertyChanged(TypeBuilder typeBuilder)
        {
            // Builds an INotifyPropertyChanged-style PropertyChanged event on the type being
            // generated. The event has add and remove accessors and a public
            // OnPropertyChanged(string) method that raises it, and that method is returned.
            const MethodAttributes attribs = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.SpecialName;

            MethodInfo combineInfo = typeof(Delegate).GetMethod("Combine", new Type[] { typeof(Delegate), typeof(Delegate) });
            MethodInfo removeInfo = typeof(Delegate).GetMethod("Remove", new Type[] { typeof(Delegate), typeof(Delegate) });
            MethodInfo invokeInfo = typeof(PropertyChangedEventHandler).GetMethod("Invoke");
            ConstructorInfo ctor = typeof(PropertyChangedEventArgs).GetConstructor(new Type[] { typeof(string) });

            // The backing delegate field has the same name as the event. Both accessors below read
            // this field and write it back.
            FieldBuilder eventField = typeBuilder.DefineField("PropertyChanged", typeof(PropertyChangedEventHandler), FieldAttributes.Private);

            //
            // Create the add_PropertyChanged() method
            //
            MethodBuilder eventAdd = typeBuilder.DefineMethod("add_PropertyChanged", attribs, typeof(void), new Type[] { typeof(PropertyChangedEventHandler) });
            ILGenerator addIL = eventAdd.GetILGenerator();
            // Accessor pattern: this, then this.PropertyChanged, and the handler are on the stack;
            // Delegate.Combine merges them, and the result is cast back to
            // PropertyChangedEventHandler before it is stored in the field.
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldfld, eventField);
            addIL.Emit(OpCodes.Ldarg_1);
            addIL.Emit(OpCodes.Call, combineInfo);
            addIL.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
            addIL.Emit(OpCodes.Stfld, eventField);
            addIL.Emit(OpCodes.Ret);

            //
            // Create the remove_PropertyChanged() method
            //
            MethodBuilder eventRemove = typeBuilder.DefineMethod("remove_PropertyChanged", attribs, typeof(void), new Type[] { typeof(PropertyChangedEventHandler) });
            ILGenerator removeIL = eventRemove.GetILGenerator();
            // Same pattern as add, but Delegate.Remove takes the handler out of the field.
            // Removing the last handler leaves the field null.
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldfld, eventField);
            removeIL.Emit(OpCodes.Ldarg_1);
            removeIL.Emit(OpCodes.Call, removeInfo);
            removeIL.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
            removeIL.Emit(OpCodes.Stfld, eventField);
            removeIL.Emit(OpCodes.Ret);

            //
            // Create the OnPropertyChanged method that will raise the event.
            //
            MethodBuilder onPropertyChanged = typeBuilder.DefineMethod("OnPropertyChanged", MethodAttributes.Public, typeof(void), new Type[] { typeof(string) });
            ILGenerator opcIL = onPropertyChanged.GetILGenerator();
            Label eventExit = opcIL.DefineLabel();
            opcIL.DeclareLocal(typeof(PropertyChangedEventHandler));
            opcIL.Emit(OpCodes.Nop);
            opcIL.Emit(OpCodes.Ldarg_0);
            // The field is copied into local 0 first, and both the null check and the invoke use
            // that copy. This way a handler removed between the check and the call cannot cause a
            // null call.
            opcIL.Emit(OpCodes.Ldfld, eventField);
            opcIL.Emit(OpCodes.Stloc_0);
            opcIL.Emit(OpCodes.Ldloc_0);
            opcIL.Emit(OpCodes.Ldnull);
            opcIL.Emit(OpCodes.Ceq);
            // When there are no subscribers, the method jumps straight to the return and no
            // PropertyChangedEventArgs is allocated.
            opcIL.Emit(OpCodes.Brtrue, eventExit);

            // Calls handler.Invoke(this, new PropertyChangedEventArgs(name)), using the method's
            // string argument as the property name.
            opcIL.Emit(OpCodes.Ldloc_0);
            opcIL.Emit(OpCodes.Ldarg_0);
            opcIL.Emit(OpCodes.Ldarg_1);
            opcIL.Emit(OpCodes.Newobj, ctor);
            opcIL.Emit(OpCodes.Callvirt, invokeInfo);

            opcIL.MarkLabel(eventExit);
            opcIL.Emit(OpCodes.Ret);

            // The event only links the three methods to one another. The field, the accessors and
            // the raise method were already defined above.
            EventBuilder eventInfo = typeBuilder.DefineEvent("PropertyChanged", EventAttributes.None, typeof(PropertyChangedEventHandler));

            eventInfo.SetRaiseMethod(onPropertyChanged);
            eventInfo.SetAddOnMethod(eventAdd);
            eventInfo.SetRemoveOnMethod(eventRemove);

            return onPropertyChanged;
        }
    }
}
