/*
 * A value type holding four integer insets: left, top, right and bottom. It can be built from one
 * value, from four values, or from a comma-separated string, and GetString writes it back in that
 * string form. Horizontal and Vertical sum the opposite sides. Empty is the all-zero instance, set
 * by the static constructor.
 */
using System;

namespace GarroVik
{
	public struct tbPadding
	{
		public static tbPadding Empty;
		private int m_WidthLeft;
		private int m_HeightTop;
		private int m_WidthRight;
		private int m_HeightButtom;

        static tbPadding()
		{
			Empty = new tbPadding(0);
		}



        /// <summary>
        /// 统一Padding
        /// </summary>
        /// <param name="intAll">上下左右值</param>
        public tbPadding(int intAll)
		{
            this = default(tbPadding);
            this.m_WidthLeft = intAll;
			this.m_HeightTop = intAll;
			this.m_WidthRight = intAll;
			this.m_HeightButtom = intAll;
		}

        /// <summary>
        /// 单独设置Padding
        /// </summary>
        public tbPadding(int intWidthLeft, int intHeightTop, int intWidthRight, int intHeightButtom)
		{
            this = default(tbPadding);
            this.m_WidthLeft = intWidthLeft;
			this.m_HeightTop = intHeightTop;
			this.m_WidthRight = intWidthRight;
			this.m_HeightButtom = intHeightButtom;
		}

		/// <summary>
		/// Parses "left,top,right,bottom"; for example, "4,8,4,8" gives Left 4, Top 8, Right 4,
		/// Bottom 8. Items after the fourth are ignored. A null string, fewer than four items, or
		/// any item that is not an integer sends control to the catch, which sets all four values
		/// to zero.
		/// </summary>
		public tbPadding(string PointString)
		{
            this = default(tbPadding);
            try
            {
				var numString = PointString.Split(',', StringSplitOptions.None);
				this.m_WidthLeft = Convert.ToInt32(numString[0]);
                this.m_HeightTop = Convert.ToInt32(numString[1]);
                this.m_WidthRight = Convert.ToInt32(numString[2]);
                this.m_HeightButtom = Convert.ToInt32(numString[3]);
			}
			catch
            {
                this.m_WidthLeft = 0;
                this.m_HeightTop = 0;
                this.m_WidthRight = 0;
                this.m_HeightButtom = 0;
			}
		}

        public bool IsEmpty
        {
			get
			{
				return (this.m_WidthLeft == 0 && this.m_WidthRight == 0 && this.m_HeightTop == 0 && this.m_HeightButtom == 0);
			}
		}

        /// <summary>
        /// Produces the same comma-separated order that the string constructor parses, so the two
        /// round-trip.
        /// </summary>
        public string GetString
        {
			get
			{
				return string.Format("{0},{1},{2},{3}", this.m_WidthLeft, this.m_HeightTop, this.m_WidthRight, this.m_HeightButtom);
			}
		}

        public int Left
        {
			get
			{
				return this.m_WidthLeft;
			}
			set
			{
                this.m_WidthLeft = value;
			}
		}

        public int Top
        {
			get
			{
				return this.m_HeightTop ;
			}
			set
			{
                this.m_HeightTop = value;
			}
		}

        public int Right
        {
			get
			{
				return this.m_WidthRight;
			}
			set
			{
                this.m_WidthRight = value;
			}
		}

        public int Bottom
        {
			get
			{
				return this.m_HeightButtom;
			}
			set
			{
                this.m_HeightButtom = value;
			}
		}

        /// <summary>
        /// For example, Left 4 and Right 6 give 10.
        /// </summary>
        public int Horizontal
        {
			get
			{
				return this.m_WidthLeft + this.m_WidthRight;
			}
		}

        public int Vertical
        {
			get
			{
				return this.m_HeightTop + this.m_HeightButtom;
			}
		}

		/// <summary>
		/// Labels the four values with no separators, for example
		/// "Width1=4Height1=8Width2=4Height2=8". This format differs from GetString and cannot be
		/// read back by the string constructor.
		/// </summary>
		public override string ToString()
		{
			return "Width1=" + this.Left.ToString() + "Height1=" + this.Top.ToString() + "Width2=" + this.Right.ToString() + "Height2=" + this.Bottom.ToString();
		}
	}
}
