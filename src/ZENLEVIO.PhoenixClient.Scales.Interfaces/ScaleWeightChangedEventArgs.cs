/*
 * Carries a weight reading and its scale to WeightChanged handlers; both are set once in the
 * constructor, unchecked for null, and exposed read-only.
 */
using System;
using ZENLEVIO.PhoenixClient.Common.Interfaces;

namespace ZENLEVIO.PhoenixClient.Scales.Interfaces
{
	public class ScaleWeightChangedEventArgs : EventArgs
	{
		private IWeight		m_weight;
		private IScale		m_scale;

		public ScaleWeightChangedEventArgs(IScale scale, IWeight weight)
		{
			m_weight = weight;
			m_scale = scale;
		}

		public IWeight Weight
		{
			get { return m_weight; }
		}

		public IScale Scale
		{
			get { return m_scale; }
		}
	}
}
