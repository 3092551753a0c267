using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace CommonTool.ViewModel.AutoConfig
{
    /// <summary>
    /// View Model of group of parameters for auto generated UI
    /// </summary>
    /// <typeparam name="T">Type of paramter attribute for targeted object</typeparam>
    public class ParamGroupViewModel<T> : ViewModelBase where T:ParamAttribute
    {
        /// <summary>
        /// Type of targeted object
        /// </summary>
        private readonly Type objType;

        /// <summary>
        /// Create list of parameter group view model from type
        /// </summary>
        /// <param name="type">Type of targeted object</param>
        /// <returns></returns>
        public static List<ParamGroupViewModel<T>> Create(Type type)
        {
            // Groups are keyed by GroupName, so members sharing a name land in one group.
            Dictionary<string, ParamGroupViewModel<T>> ret = new Dictionary<string, ParamGroupViewModel<T>>();

            // loop through wanted member
            foreach (var tuple in GetWantedMembers(type))
            {
                MemberWrapper member = tuple.Item1;
                T attr = tuple.Item2;

                // if group is not existing, create one
                string groupName = attr.GroupName;
                // A null GroupName would throw here as a dictionary key, so every top-level
                // attribute needs a group name.
                if (!ret.ContainsKey(groupName))
                {
                    ret.Add(groupName, new ParamGroupViewModel<T>(groupName, type));
                }

                // create view model from attribute
                string paramName = attr.Name ?? member.Name;
                // Nested members add their inner parameters flattened into this group, named with
                // the member name as prefix.
                if (attr.IsNested)
                {
                    // nested structure
                    ret[groupName].Params.AddRange(NestedCreate(member.Type, paramName));
                }
                else
                {
                    // The attribute's Name overrides the member name; names must match those later
                    // rebuilt in Operation so OperateOnParam can find them.
                    ParamViewModel param = new ParamViewModel(member)
                    {
                        Name = paramName,
                        Description = attr.Description,
                        Editable = attr.Editable,
                        FontSize = attr.FontSize,
                        Foreground = attr.Foreground,
                        Background = attr.Background
                    };
                    ret[groupName].Params.Add(param);
                }
            }
            // Group order follows first appearance of each group name among fields then
            // properties.
            return ret.Values.ToList();
        }

        /// <summary>
        /// Used to create parameter group view model of nested structure
        /// </summary>
        /// <param name="type">Type of targeted object</param>
        /// <param name="prefix">Prefix of new name</param>
        /// <returns></returns>
        private static List<ParamViewModel> NestedCreate(Type type, string prefix = "")
        {
            List<ParamViewModel> ret = new List<ParamViewModel>();

            // loop through wanted member
            foreach (var tuple in GetWantedMembers(type))
            {
                MemberWrapper member = tuple.Item1;
                T attr = tuple.Item2;

                // create view model from attribute
                string paramName = attr.Name ?? member.Name;
                // Nested names join with an underscore, e.g. prefix "Motor" and member "Speed"
                // give "Motor_Speed"; deeper levels chain further, e.g. "A_B_C".
                if(prefix != string.Empty) { paramName = prefix + "_" + paramName; }

                // Recursion has no depth guard, so a type that nests itself would recurse without
                // end.
                if (attr.IsNested)
                {
                    // nested structure
                    ret.AddRange(NestedCreate(member.Type, paramName));
                }
                else
                {

                    ParamViewModel param = new ParamViewModel(member)
                    {
                        Name = paramName,
                        Description = attr.Description,
                        Editable = attr.Editable,
                        FontSize = attr.FontSize,
                        Foreground = attr.Foreground,
                        Background = attr.Background
                    };
                    ret.Add(param);
                }
            }
            return ret;
        }


        /// <summary>
        /// Private constructor to disallow from outside, and to allow LINQ from dictionary value to list
        /// </summary>
        /// <param name="groupName">Name of group to construct</param>
        /// <param name="type">Type of targeted object</param>
        private ParamGroupViewModel(string groupName, Type type)
        {
            // The type is kept so Get and Set can re-scan members instead of storing them.
            objType = type;
            GroupName = groupName;
            Params = new List<ParamViewModel>();
        }

        /// <summary>
        /// Name of group
        /// </summary>
        public string GroupName
        {
            get => groupName;
            set => SetProperty(ref groupName, value);
        }
        private string groupName;

        /// <summary>
        /// left column width of the parameters
        /// </summary>
        public int ParamWidth
        {
            get => paramWidth;
            set => SetProperty(ref paramWidth, value);
        }
        private int paramWidth;

        /// <summary>
        /// Parameter list to display
        /// </summary>
        public List<ParamViewModel> Params
        {
            get => _params;
            set => SetProperty(ref _params, value);
        }
        private List<ParamViewModel> _params;

        /// <summary>
        /// This group is visible or not
        /// </summary>
        public Visibility IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }
        private Visibility isVisible;

        /// <summary>
        /// Update parameter list to newest value
        /// </summary>
        /// <param name="obj">Targeted object</param>
        public void GetValue(object obj)
        {
            Operation(obj, Op.Get);
        }

        /// <summary>
        /// Update targeted object from current parameter list
        /// </summary>
        /// <param name="obj">Targeted object</param>
        public void SetValue(object obj)
        {
            Operation(obj, Op.Set);
        }


        /// <summary>
        /// Specific operation constant
        /// </summary>
        private enum Op
        {
            /// <summary>
            /// Get copies object values into the parameters; Set writes parameters back into the
            /// object.
            /// </summary>
            Get,
            Set
        }

        /// <summary>
        /// Do the operation which user specified
        /// </summary>
        /// <param name="obj">Targeted object</param>
        /// <param name="op">Operation constant</param>
        private void Operation(object obj, Op op)
        {
            // loop through wanted members
            foreach (var tuple in GetWantedMembers(objType))
            {
                MemberWrapper member = tuple.Item1;
                T attr = tuple.Item2;

                // in correct group
                if (attr.GroupName == null || attr.GroupName == GroupName)
                {
                    // get name to operate
                    string name = attr.Name ?? member.Name;

                    if (attr.IsNested)
                    {
                        // nested structure, recursive call
                        object newObj = member.GetValue(obj);
                        NestedOperation(newObj, member.Type, op, name);
                        if (member.Type.IsValueType) { WriteBack(obj, objType, member.Name, newObj); }
                    }
                    else
                    {
                        // do actual operation
                        OperateOnParam(obj, name, op);
                    }
                }
            }
        }

        /// <summary>
        /// Assign a boxed value-type member back to its owner object
        /// </summary>
        /// <param name="obj">Owner object</param>
        /// <param name="type">Type of owner object</param>
        /// <param name="memberName">Name of member</param>
        /// <param name="value">Value to assign</param>
        private static void WriteBack(object obj, Type type, string memberName, object value)
        {
            FieldInfo f = type.GetField(memberName, BindingFlags.Instance | BindingFlags.Public);
            if (f != null) { f.SetValue(obj, value); return; }
            PropertyInfo p = type.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite) { p.SetValue(obj, value); }
        }

        /// <summary>
        /// Do the operation which user specified, which is called by nested structure
        /// </summary>
        /// <param name="obj">Targeted object</param>
        /// <param name="type">Type of object</param>
        /// <param name="op">Operation constant</param>
        /// <param name="prefix">Prefix of name of sub-object</param>
        private void NestedOperation(object obj, Type type, Op op, string prefix = "")
        {
            // loop through wanted members
            foreach (var tuple in GetWantedMembers(type))
            {
                MemberWrapper member = tuple.Item1;
                T attr = tuple.Item2;

                // in correct group
                if (attr.GroupName == null || attr.GroupName == GroupName)
                {
                    // get name to operate
                    string name = attr.Name ?? member.Name;
                    // Must build names the same way as NestedCreate, otherwise lookups in
                    // OperateOnParam find nothing.
                    if(prefix != string.Empty) { name = prefix + "_" + name; }

                    if (attr.IsNested)
                    {
                        // nested structure, recursive call
                        object newObj = member.GetValue(obj);
                        NestedOperation(newObj, member.Type, op, name);
                        if (member.Type.IsValueType) { WriteBack(obj, type, member.Name, newObj); }
                    }
                    else
                    {
                        // do actual operation
                        OperateOnParam(obj, name, op);
                    }
                }
            }
        }


        /// <summary>
        /// View model will require mutli-level operation, so here we will do the most basic one, operate on param with named value according to operation constant.
        /// We loop through the parameter list to find the n-th parameter actually for correspondent index isn't kept.
        /// </summary>
        /// <param name="obj">Targeted object</param>
        /// <param name="name">Name to operate</param>
        /// <param name="op">Operation constant</param>
        private void OperateOnParam(object obj, string name, Op op)
        {
            // loop through parameters
            foreach (var param in Params)
            {
                // find n-th parameter
                if(param.Name == name)
                {
                    switch (op)
                    {
                        // The parameter's names are crossed: group Get shows the object's value
                        // through its SetValue, and Set writes the entered text into the object
                        // through its GetValue.
                        case Op.Get:
                            param.SetValue(obj);
                            break;
                        case Op.Set:
                            param.GetValue(obj);
                            break;
                        default:
                            break;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Get wanted field and property with T attribute found
        /// </summary>
        /// <param name="type">Type of object</param>
        /// <returns>Enumbale of tuple with (Field wrapper, Attribute) & (Property wrapper, Attribute)</returns>
        private static IEnumerable<Tuple<MemberWrapper, T>> GetWantedMembers(Type type)
        {
            List<Tuple<MemberWrapper, T>> memberInfos = new List<Tuple<MemberWrapper, T>>();

            // Only public instance members are scanned; static or non-public ones never appear.
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo f in fields)
            {
                T attribute = f.GetCustomAttribute(typeof(T)) as T;
                // Members whose attribute has Visible false are left out of both building and
                // Get/Set.
                if (attribute != null && attribute.Visible)
                {
                    var tup = new Tuple<MemberWrapper, T>(new MemberWrapper(f), attribute);
                    memberInfos.Add(tup);
                }
            }

            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo p in properties)
            {
                T attribute = p.GetCustomAttribute(typeof(T)) as T;
                if (attribute != null && attribute.Visible)
                {
                    var tup = new Tuple<MemberWrapper, T>(new MemberWrapper(p), attribute);
                    memberInfos.Add(tup);
                }
            }
            // Fields always come before properties in the result, which fixes parameter order in
            // the UI.
            return memberInfos;
        }
    }
}
