/*
 * Describes a scale reached as a USB serial device, which callers read either by polling GetWeight
 * or by subscribing to WeightChanged.
 */
using System;
using ZENLEVIO.PhoenixClient.Common.Interfaces;

namespace ZENLEVIO.PhoenixClient.Scales.Interfaces
{
	public enum EWeightUnits
	{
		Unit_Gram,
		Unit_Tenth_Ounce,
	}
															  
	public interface IWeight
	{
		EWeightUnits Unit
		{
			get;
			set;
		}

		/// <summary>
		/// A whole-number amount, read in the unit given by Unit.
		/// </summary>
		long Value
		{
			get;
			set;
		}
	}

	public interface IScale : IUsbSerialDevice
	{
		event EventHandler<ScaleWeightChangedEventArgs> WeightChanged;

		IWeight	GetWeight();
	}
}
