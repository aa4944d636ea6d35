namespace NationalInstruments.Skyline.TDMReader.TdmInterface
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// TdmDataModel, root object in file.
    /// </summary>
    public abstract class TdmDataModel : TdmObjectWithProperties
    {
        /// <summary>
        /// Gets or sets a value indicating whether to calculate channel length.
        /// </summary>
        public bool CalculateChannelLength { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmDataModel"/> class.
        /// </summary>
        /// <param name="props">Properties.</param>
        protected TdmDataModel(ITdmPropertyCollection props)
            : base(props)
        {
        }
    }
}
