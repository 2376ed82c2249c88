namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    using System;
    using Interfaces;

    /// <summary>
    /// A weight held as an integer in grams, or in tenths of an ounce when the unit is Unit_Tenth_Ounce.
    /// </summary>
    class Weight : IWeight
    {
        /// <summary>
        /// Default conversion factor between ounces to grams
        /// </summary>
        public static readonly decimal
                OUNCE_TO_GRAMS = 28.349523125m;
        /// <summary>
        /// Default conversion factor between pounds to ounces
        /// </summary>
        public static readonly decimal
                POUND_TO_OUNCE = 16;

        #region Members
        private EWeightUnits m_Unit;
        private Int64 m_Value;
        #endregion // Members

        #region Methods

        public override string ToString()
        {
            switch (m_Unit)
            {
                case EWeightUnits.Unit_Gram:

                    return string.Format("{0} g", m_Value);

                case EWeightUnits.Unit_Tenth_Ounce:

                    decimal lTenthOunces = m_Value;
                    // Splits tenths of an ounce into pounds and remainder, 160 tenths per pound;
                    // 250 gives 1 lb 9 oz.
                    decimal lLb = Math.Round(Math.Floor( lTenthOunces / 160));
                    decimal lOz = lTenthOunces - lLb * 160;
                    return string.Format("{0} lb {1} oz", Decimal.ToInt64(lLb), lOz / 10);

                default:
                    return "Cannot convert Unit";
            }
        }

        public Weight GetWeight(EWeightUnits unit)
        {
            // Create a new Weight Object
            Weight weight = new Weight();

            // Set the unit
            weight.Unit = unit;

            // Check if the conversion is required
            if (m_Unit == unit)
            {
                // No conversion required: Directly assign the value 
                weight.Value = Value;
            }
            else
            {
                // But first check which unit is required
                if (unit == EWeightUnits.Unit_Gram)
                {
                    // The required unit is grams:
                    // so the current one was ounces and then has to be converted
                    // so convert ounces to grams
                    // NOTE: the "ToInt64" method truncates the number
                    weight.Value = Decimal.ToInt64(Value * OUNCE_TO_GRAMS) / 10;
                }
                else
                {
                    // Conversely the required unit was ounces (lb - oz)
                    // so obviously the weight we have is in grams
                    // so convert grams to ounces
                    // NOTE: the "ToInt64" method truncates the number
                    weight.Value = Decimal.ToInt64(Value * 10 / OUNCE_TO_GRAMS);
                }
            }
            // Return the new weight object we have created
            return weight;
        }

        #endregion // Methods

        #region Constructors

        public Weight()
        {
        }

        #endregion // Constructors

        #region Properties

        #region Interface IWeight Members

        public EWeightUnits Unit
        {
            get
            {
                return m_Unit;
            }
            set
            {
                m_Unit = value;
            }
        }

        public Int64 Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }


        /// <summary>
        /// Exact field match: 1 g and the same weight in ounces are not Equals here, though ==
        /// compares them in grams.
        /// </summary>
        public bool Equals(Weight other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.m_Unit, m_Unit) && other.m_Value == m_Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Weight)) return false;
            return Equals((Weight) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (m_Unit.GetHashCode()*397) ^ m_Value.GetHashCode();
            }
        }

        /// <summary>
        /// Compares after converting to grams, so rounding in the conversion decides equality
        /// across units.
        /// </summary>
        public static bool operator ==(Weight weight1, Weight weight2)
        {
            // If both are null, or both are same instance,
            // return true.
            if (ReferenceEquals(null, weight1) && ReferenceEquals(null, weight2))
                return true;

            // If one is null, but not both, return false.
            if (ReferenceEquals(null, weight1) || ReferenceEquals(null, weight2))
                return false;

            return
                   weight1.GetWeight(EWeightUnits.Unit_Gram).Value ==
                   weight2.GetWeight(EWeightUnits.Unit_Gram).Value;
        }

        public static bool operator !=(Weight weight1, Weight weight2)
        {
            return !(weight1 == weight2);
        }

        public static bool operator <(Weight weight1, Weight weight2)
        {
            // Ordering operators throw on null instead of defining an order for it, unlike ==.
            if (null == weight1)
                throw new ArgumentNullException("weight1");

            if (null == weight2)
                throw new ArgumentNullException("weight2");

            return weight1.GetWeight(EWeightUnits.Unit_Gram).Value <
                   weight2.GetWeight(EWeightUnits.Unit_Gram).Value;
        }

        public static bool operator >(Weight weight1, Weight weight2)
        {
            if (null == weight1)
                throw new ArgumentNullException("weight1");

            if (null == weight2)
                throw new ArgumentNullException("weight2");

            return weight1.GetWeight(EWeightUnits.Unit_Gram).Value >
                   weight2.GetWeight(EWeightUnits.Unit_Gram).Value;
        }

        public static bool operator <=(Weight weight1, Weight weight2)
        {
            if (null == weight1)
                throw new ArgumentNullException("weight1");

            if (null == weight2)
                throw new ArgumentNullException("weight2");

            return weight1.GetWeight(EWeightUnits.Unit_Gram).Value <=
                   weight2.GetWeight(EWeightUnits.Unit_Gram).Value;
        }

        public static bool operator >=(Weight weight1, Weight weight2)
        {
            if (null == weight1)
                throw new ArgumentNullException("weight1");

            if (null == weight2)
                throw new ArgumentNullException("weight2");

            return weight1.GetWeight(EWeightUnits.Unit_Gram).Value >=
                   weight2.GetWeight(EWeightUnits.Unit_Gram).Value;
        }

        #endregion // Interface IWeight Members
        #endregion // Properties
    }
}
