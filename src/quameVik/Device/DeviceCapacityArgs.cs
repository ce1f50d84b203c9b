using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    /// <summary>
    /// Device capacity arguments.
    /// </summary>
    public class DeviceCapacityArgs:EventArgs
    {
        /// <summary>
        /// The dic capacity type. UInt64
        /// </summary> 
        private Dictionary<DeviceCapacityType, long> dicCapacityType;
        /// <summary>
        /// The dic capacity count. UInt32
        /// </summary>
        private Dictionary<DeviceCapacityType, int> dicCapacityCount;
        /// <summary>
        /// The identifier.
        /// </summary>
        private string identifier;

        /// <summary>
        /// Gets the list capacity type.
        /// </summary>
        /// <value>The list capacity type.</value>
        public Dictionary<DeviceCapacityType, long> ListCapacityType {
            get {
                return dicCapacityType;
            }
            set {
                dicCapacityType = value;
            }
        }

        /// <summary>
        /// Gets the list capacity count.
        /// </summary>
        /// <value>The list capacity count.</value>
        public Dictionary<DeviceCapacityType,int> ListCapacityCount
        {
            get {
                return dicCapacityCount;
            }
            set {
                dicCapacityCount = value;
            }
         }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifirer 
        {
            get {
                return identifier;
            }
            set {
                identifier = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.DeviceCapacityArgs"/> class.
        /// </summary>
        /// <param name="strIdentifier">String identifier.</param>
        /// <param name="dicCapacityType">Dic capacity type.</param>
        public DeviceCapacityArgs(string strIdentifier,Dictionary<DeviceCapacityType,long> dicCapacityType)
		{
			
			// This constructor fills only the size map; the count map starts as a new empty
			// dictionary, so it is never null here.
			dicCapacityCount = new Dictionary<DeviceCapacityType, int>();
			identifier = string.Empty;
            // The empty-string assignment is overwritten at once, so a null identifier argument
            // stays null.
            identifier = strIdentifier;
			// The caller's dictionary is kept by reference, so later changes by the caller show
			// through this property.
			this.dicCapacityType = dicCapacityType;
		}

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.DeviceCapacityArgs"/> class.
        /// </summary>
        /// <param name="strIdentifier">String identifier.</param>
        /// <param name="dicCapacityCount">Dic capacity count.</param>
		public DeviceCapacityArgs(string strIdentifier,Dictionary<DeviceCapacityType,int> dicCapacityCount)
		{
			
			// This constructor fills only the count map; the size map starts as a new empty
			// dictionary.
			dicCapacityType = new Dictionary<DeviceCapacityType, long>();

			identifier = string.Empty;
            identifier = strIdentifier;
			
			// Kept by reference, like the size map in the other constructor.
			this.dicCapacityCount = dicCapacityCount;
		}

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.DeviceCapacityArgs"/> class.
        /// </summary>
        /// <param name="strIdentifier">String identifier.</param>
        /// <param name="dicCapacityType">Dic capacity type.</param>
        /// <param name="dicCapacityCount">Dic capacity count.</param>
        public DeviceCapacityArgs(string strIdentifier, Dictionary<DeviceCapacityType, long> dicCapacityType, Dictionary<DeviceCapacityType, int> dicCapacityCount)
        {

            // These empty dictionaries are replaced by the arguments below, so passing null leaves
            // either map null.
            this.dicCapacityCount = new Dictionary<DeviceCapacityType, int>();
            this.dicCapacityType = new Dictionary<DeviceCapacityType, long>();

            identifier = string.Empty;
            identifier = strIdentifier;

            // Both maps are shared by reference with the caller.
            this.dicCapacityCount = dicCapacityCount;
            this.dicCapacityType = dicCapacityType;
        }
    }
}
