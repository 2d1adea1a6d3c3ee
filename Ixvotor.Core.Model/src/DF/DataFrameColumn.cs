using System;
using System.Collections;

namespace Ixvotor.Core.Model.DF
{
    /// <summary>
    /// Holds data frame column data.
    /// </summary>
    public abstract class DataFrameColumn : System.Collections.IEnumerable
    {
        /// <summary>
        /// The length of the column.
        /// </summary>
        private long _length;

        /// <summary>
        /// Gets the length of the column.
        /// </summary>
        /// <returns>An <see cref="long"/> representing the length of the current column.</returns>
        public long Length
        {
            get => _length;
            // Only subclasses can set the length. A negative value throws
            // ArgumentOutOfRangeException and keeps the previous length.
            protected set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                _length = value;
            }
        }

        /// <summary>
        /// The column name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <returns>A <see cref="string"/> representing the name of the current column.</returns>
        public string Name => _name;

        /// <summary>
        /// Gets the data type of the column.
        /// </summary>
        public Type DataType { get; }

        /// <summary>
        /// Initializes a new columnar instance of the <see cref="DataFrameColumn"/> class.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="length">The length of the column.</param>
        /// <param name="type">The <see cref="Type"/>for the column.</param>
        protected DataFrameColumn(string name, long length, Type type)
        {
            // Length is assigned first, through the checked setter, so a negative length throws
            // before the name and type are stored.
            Length = length;
            _name = name;
            DataType = type;
        }

        ///  <summary>
        ///  Returns an enumerator that iterates through the elements of a <see cref="DataFrameColumn"/>.
        ///  </summary>
        ///  <returns>Returns an enumerator that iterates through the elements of a <see cref="DataFrameColumn"/>.</returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumeratorCore();

        /// <summary>
        /// Gets an enumerator that iterates through the elements of the column.
        /// </summary>
        /// <returns>An enumerator over the column's elements.</returns>
        protected abstract IEnumerator GetEnumeratorCore();

        /// <summary>
        /// Gives each element's value as a double.
        /// </summary>
        public abstract System.Collections.Generic.IReadOnlyList<double> GetValues();

        /// <summary>
        /// Internal abstract members can only be overridden inside this assembly, so subclasses
        /// cannot be written elsewhere.
        /// </summary>
        internal abstract void ApplyImplementation(double value);

        internal abstract void ApplyImplementation(Func<double, double> func);
    }
}
