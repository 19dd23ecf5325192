/*
 * Holds named option values in one dictionary, keyed by a name alone or by the name with one or
 * two indices, and tracks whether they changed since the last check. Every write goes through
 * sOpt, which compares the old and new values and raises one of two pending-edit flags, chosen by
 * whether LatchHardwareKeys had already recorded the key. The IsDirty family reads and then clears
 * those flags. Item options store an integer position that is resolved against an option list from
 * the hardware or from OptionLists. Bags are copied, written and read back with BinaryFormatter,
 * and reading accepts only the types a bag holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

namespace Infrastructure {
    /// <summary>
    /// Needed by Save and Open, which serialize every field, so the dictionaries and both pending
    /// flags travel with the bag.
    /// </summary>
    [Serializable] 
	
	public class OptionBag {
        /// <summary>
        /// The plain key format leaves the name unchanged, so an unindexed key equals the name;
        /// HasOption(string) depends on this by looking up the raw name.
        /// </summary>
        const string KeyFormat = "{0}";
        /// <summary>
        /// Indexed keys join parts with '#': SetOption("Gain", 2, v) stores under "Gain#2", and
        /// SetOption("Gain", 1, 3, v) under "Gain#1#3".
        /// </summary>
        const string KeyFormatx = "{0}#{1}";
        const string KeyFormatxy = "{0}#{1}#{2}";
        Dictionary<string, Object> bag;
        /// <summary>
        /// Only its keys matter, since each value is added as false; a key present here makes sOpt
        /// treat that option as hardware.
        /// </summary>
        Dictionary<string, bool> hardwarebag;
        /// <summary>
        /// Set by sOpt for changed non-hardware keys; cleared by IsOtherDirty, IsDirty and
        /// LatchHardwareKeys.
        /// </summary>
        bool EditsPending;
        bool HardwareEditsPending;

        public OptionBag() {
            bag = new Dictionary<string, Object>();
            hardwarebag = new Dictionary<string, bool>();
        }


        /// <summary>
        /// Removing a key raises neither pending flag.
        /// </summary>
        public void RemoveOptionItem(string bk) {
            if (bag.ContainsKey(bk)) {
                lock (this) {
                    bag.Remove(bk);
                }
            }
        }


        /// <summary>
        /// Returns true at once when the stored version matches Constants.OptionsSetVersion, and
        /// false when the version option is missing or not an int, because IntOption then throws.
        /// Otherwise the hardware gets the bag with the old and current versions; only if it
        /// accepts is the new version written, which through sOpt also raises a pending flag.
        /// </summary>
        public bool UpgradeOptionsOk(IHardware hrd) {
            int ov;
            try {
                ov = IntOption("OptionsSetVersion");
                if (ov == Constants.OptionsSetVersion) return true;
            } catch (Exception) {
                return false;
            }

            if (!hrd.UpgradeOptionsOk(this, ov, Constants.OptionsSetVersion)) return false;
            SetOption("OptionsSetVersion", Constants.OptionsSetVersion);
            return true;
        }




        /// <summary>
        /// Builds a name with a '$' pattern, e.g. ("Gain", 3) gives "Gain$3$"; this is separate
        /// from the '#' keys BuildKey makes, so the result is passed on as an ordinary name.
        /// </summary>
        public static string OptionNameNumbered(string optionname, int number) {
            return string.Format("{0}${1}$", optionname, number);
        }

        static string BuildKey(string s) {
            return string.Format(KeyFormat, s);
        }

        static string BuildKey(string s, int idx) {
            return string.Format(KeyFormatx, s, idx);
        }

        static string BuildKey(string s, int idx, int idy) {
            return string.Format(KeyFormatxy, s, idx, idy);
        }


        /// <summary>
        /// Keys above 1000 are resolved by OptionLists, the rest by the hardware. A stored position
        /// past the end falls back to the first entry: with three entries a stored 5 yields entry
        /// 0.
        /// </summary>
        object GetItemObject(int lix, IHardware hrd, OptionListKey olk, object arg) {
            OptionList lst = (int)olk > 1000 ? OptionLists.GetOptionList(olk, arg) : hrd.GetOptionList(olk, arg);
            if (lix >= lst.Count) {
                lix = 0;
            }
            return lst[lix].PayLoad;
        }



        /// <summary>
        /// Throws KeyNotFoundException when the key is absent; the WithDefault methods rely on that
        /// to substitute their default.
        /// </summary>
        object gOpt(string bk) {
            object o = null;
            lock (this) {
                o = bag[bk];
            }
            return o;
        }

        public object GetOptionWithDefault(string k, object def) {
            object option = null;
            try {
                option = GetOption(k);
            } catch (Exception) {
                option = def;
            }
            return option;
        }

        public object GetOption(string k) {
            return gOpt(BuildKey(k));
        }

        public object GetOption(string k, int idx) {
            return gOpt(BuildKey(k, idx));
        }

        public object GetOption(string k, int idx, int idy) {
            return gOpt(BuildKey(k, idx, idy));
        }

        /// <summary>
        /// Catches any exception, so a missing key and a stored value that is not a boxed int both
        /// give def.
        /// </summary>
        public int IntOptionWithDefault(string k, int def) {
            int retval = 0;
            try {
                retval = IntOption(k);
            } catch (Exception) {
                retval = def;
            }
            return retval;
        }

        public int IntOption(string k) {
            return (int)GetOption(k);
        }

        public int IntOption(string k, int idx) {
            return (int)GetOption(k, idx);
        }

        public int IntOption(string k, int idx, int idy) {
            return (int)GetOption(k, idx, idy);
        }

        /// <summary>
        /// Only a missing key yields def; a stored non-string value still makes the cast throw.
        /// </summary>
        public string StringOptionWithDefault(string k, string def) {
            return (string)GetOptionWithDefault(k, def);
        }

        public string StringOption(string k) {
            return (string)GetOption(k);
        }

        public string StringOption(string k, int idx) {
            return (string)GetOption(k, idx);
        }

        public string StringOption(string k, int idx, int idy) {
            return (string)GetOption(k, idx, idy);
        }

        /// <summary>
        /// The option holds a list position, not the value; the payload at that position is
        /// returned.
        /// </summary>
        public object GetItemOption(string k, IHardware hrd, OptionListKey olk, object arg = null) {
            return GetItemObject(IntOption(k), hrd, olk, arg);
        }

        public object GetItemOption(string k, int idx, IHardware hrd, OptionListKey olk, object arg = null) {
            return GetItemObject(IntOption(k, idx), hrd, olk, arg);
        }

        public object GetItemOption(string k, int idx, int idy, IHardware hrd, OptionListKey olk, object arg = null) {
            return GetItemObject(IntOption(k, idx, idy), hrd, olk, arg);
        }

        public int IntItemOption(string k, IHardware hrd, OptionListKey olk, object arg = null) {
            return (int)GetItemOption(k, hrd, olk, arg);
        }

        public int IntItemOption(string k, int idx, IHardware hrd, OptionListKey olk, object arg = null) {
            return (int)GetItemOption(k, idx, hrd, olk, arg);
        }

        public int IntItemOption(string k, int idx, int idy, IHardware hrd, OptionListKey olk, object arg = null) {
            return (int)GetItemOption(k, idx, idy, hrd, olk, arg);
        }

        public string StringItemOption(string k, IHardware hrd, OptionListKey olk, object arg = null) {
            return (string)GetItemOption(k, hrd, olk, arg);
        }

        public string StringItemOption(string k, int idx, IHardware hrd, OptionListKey olk, object arg = null) {
            return (string)GetItemOption(k, idx, hrd, olk, arg);
        }

        public string StringItemOption(string k, int idx, int idy, IHardware hrd, OptionListKey olk, object arg = null) {
            return (string)GetItemOption(k, idx, idy, hrd, olk, arg);
        }




        /// <summary>
        /// Reads and clears only the non-hardware flag, so a second call returns false until
        /// another edit. The unlocked test skips the lock when nothing is pending; the flag is read
        /// again under the lock before it is cleared.
        /// </summary>
        public bool IsOtherDirty() {
            bool retval = false;
            if (EditsPending) {
                lock (this) {
                    retval = EditsPending;
                    EditsPending = false;
                }
            }
            return retval;
        }


        /// <summary>
        /// Reports either kind of pending edit and clears both, so right after it IsOtherDirty and
        /// IsHardwareDirty also return false.
        /// </summary>
        public bool IsDirty() {
            bool retval = false;
            if (EditsPending || HardwareEditsPending) {
                lock (this) {
                    retval = EditsPending || HardwareEditsPending;
                    EditsPending = false;
                    HardwareEditsPending = false;
                }
            }
            return retval;
        }

        public bool IsHardwareDirty() {
            bool retval = false;
            if (HardwareEditsPending) {
                lock (this) {
                    retval = HardwareEditsPending;
                    HardwareEditsPending = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// The value is stored even when equal, but only a change raises a flag, and a new key
        /// always counts as a change. Hardware keys raise only HardwareEditsPending and return
        /// early; all others raise EditsPending.
        /// </summary>
        void sOpt(string k, object o) {
            bool unchanged;
            lock (this) {
                unchanged = false;
                if (bag.ContainsKey(k)) {
                    unchanged = OptionsAreEqual(bag[k], o);
                }

                bag[k] = o;

                if (!unchanged) {
                    if (hardwarebag.ContainsKey(k)) {
                        HardwareEditsPending = true;
                        return;
                    }
                    EditsPending = true;
                }
            }
        }

        public void SetOption(string k, object o) {
            sOpt(BuildKey(k), o);
        }

        public bool HasOption(string k, int idx) {
            bool exists;
            lock (this) {
                exists = bag.ContainsKey(BuildKey(k, idx));
            }
            return exists;
        }

        /// <summary>
        /// Looks up k as given, which matches SetOption(k, o) keys because the plain format adds
        /// nothing.
        /// </summary>
        public bool HasOption(string k) {
            bool exists;
            lock (this) {
                exists = bag.ContainsKey(k);
            }
            return exists;
        }


        public void SetOption(string k, int idx, object o) {
            sOpt(BuildKey(k, idx), o);
        }

        public void SetOption(string k, int idx, int idy, object o) {
            sOpt(BuildKey(k, idx, idy), o);
        }

        /// <summary>
        /// Copies raw keys, so indexed entries keep their indices, and goes through sOpt so changed
        /// or new keys raise the same flags as local edits. Entries here that sbag lacks are kept.
        /// </summary>
        public void ImportOptions(OptionBag sbag) {
            foreach (var v in sbag.bag) {
                sOpt(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Marks every key now present as hardware, resets both flags and then raises the hardware
        /// flag if any key exists, so the next IsHardwareDirty or IsDirty reports true for a
        /// non-empty bag. Keys added later count as non-hardware edits.
        /// </summary>
        public void LatchHardwareKeys() {
            hardwarebag = new Dictionary<string, bool>(bag.Count);
            lock (this) {
                foreach (var v in bag) {
                    hardwarebag.Add(v.Key, false);
                }
                HardwareEditsPending = EditsPending = false;
                if (hardwarebag.Count > 0) {
                    HardwareEditsPending = true;
                }
            }
        }


        /// <summary>
        /// Values of different types are never equal here: a stored int 5 against a long 5 falls
        /// through to object.Equals, which returns false, so sOpt counts it as a change.
        /// </summary>
        bool OptionsAreEqual(object a, object b) {
            if (a is int && b is int) {
                return (int)a == (int)b;
            }

            if (a is string && b is string) {
                return (string)a == (string)b;
            }

            if (a is long && b is long) {
                return (long)a == (long)b;
            }
            
            if (a is double && b is double) {
                return (double)a == (double)b;
            }

            return object.Equals(a, b);
        }


        /// <summary>
        /// Copies under the lock, so sOpt calls on this bag wait until the copy is made; the result
        /// is null if Helpers.Clone returns something other than an OptionBag.
        /// </summary>
        public OptionBag CloneMe() {
            object o;
            OptionBag clone;
            lock (this) {
                o = Helpers.Clone(this);
                clone = o as OptionBag;

            }
            return (clone);
        }


        /// <summary>
        /// Returns true whenever it returns; serializer failures surface as exceptions to the
        /// caller.
        /// </summary>
        public bool Save(Stream file) {
            var serializer = new BinaryFormatter();
            serializer.Serialize(file, this);
            return true;
        }

        /// <summary>
        /// The binder is set before deserializing, so each type named in the stream is checked
        /// before an instance is built.
        /// </summary>
        public static OptionBag Open(Stream file) {
            var deserializer = new BinaryFormatter { Binder = new OptionTypesBinder() };
            return (OptionBag) deserializer.Deserialize(file);
        }

        /// <summary>
        /// An options file may build only what a bag holds: the bag, enums, primitives, strings,
        /// decimals, dates, arrays of these and the generic collections over them. Any other type
        /// is refused before it is made.
        /// </summary>
        sealed class OptionTypesBinder : SerializationBinder {
            /// <summary>
            /// A type name that cannot be resolved is refused the same way as a disallowed type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                if (type == null || !IsOptionType(type)) {
                    throw new SerializationException(string.Format("{0} is not an option type.", typeName));
                }
                return type;
            }

            static bool IsOptionType(Type type) {
                if (type.IsArray) {
                    return IsOptionType(type.GetElementType());
                }
                if (type == typeof(OptionBag) || type == typeof(object) || type == typeof(string) || type.IsPrimitive || type.IsEnum
                    || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan)) {
                    return true;
                }
                // Generic types pass only from System.Collections.Generic and only if every type
                // argument passes, so Dictionary<string, bool> is accepted while a list of any
                // other class is not.
                return type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsOptionType);
            }
        }



    }
}
