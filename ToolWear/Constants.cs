/*
 * Holds app-wide constants: a lazily built list of wear-type descriptions, each read from a JSON
 * file with its image file names, plus asset namespace prefixes, a message key and a feature flag.
 * The list is built on the first read of Value and that same list is returned on every later read.
 */
using System;
using System.Collections.Generic;
using ToolWear.Helpers;
using ToolWear.Models.Entities;

namespace ToolWear
{
    public class Constants
    {
        /// <summary>
        /// List position is set by the order of the Add calls, as the index comments show, so
        /// reordering them shifts every later index; breakage is the only entry given a single
        /// image.
        /// </summary>
        public static readonly Lazy<List<WearType>> WearTypeDescriptions = new Lazy<List<WearType>>(() =>
        {
            List<WearType> wearTypes = new List<WearType>();

            //0
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("flank_wear.json", new[] { "flank_wear.jpg", "01.ISO_wear_mechanism_flank.jpg" }));
            //1
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("crater_wear.json", new[] { "crater_wear.jpg", "02.ISO_wear_mechanism_crater_wear.jpg" }));
            //2
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("notch_wear.json", new[] { "notch_wear.jpg", "03.ISO_wear_mechanism_notch_wear.jpg" }));
            //3
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("plastic_deformation_impression.json", new[] { "plastic_deformation_impression.jpg", "04.ISO_wear_mechanism_PD_impression.jpg" }));
            //4
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("plastic_deformation_depression.json", new[] { "plastic_deformation_depression.png", "05.ISO_wear_mechanism_PD_depression.jpg" }));
            //5
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("chipping_in_cutting_zone.json", new[] { "chipping_in_cutting_zone.jpg", "07.ISO_wear_mechanism_edge_chipping.jpg" }));
            //6
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("chipping_outside_cutting_zone.json", new[] { "chipping_outside_cutting_zone.jpg", "06.ISO_wear_mechanism_chipping_mec.jpg" }));
            //7
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("breakage.json", new[] { "breakage.jpg" }));
            //8
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("comb_cracks.json", new[] { "comb_cracks.jpg", "09.ISO_wear_mechanism_thermal_craks.jpg" }));
            //9
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("flaking.json", new[] { "flaking.jpg", "10.ISO_wear_mechanism_flaking.jpg" }));
            //10
            wearTypes.Add(WearTypeHelper.ReadWearTypeFromJson("built_up_edge.json", new[] { "built_up_edge.jpg", "11.ISO_wear_mechanism_built_up_edge.jpg" }));

            return wearTypes;
        });
        /// <summary>
        /// Dotted prefixes naming where wear-type images and description files live under the
        /// Assets tree.
        /// </summary>
        public const string WearTypeImageNS = "ToolWear.Assets.WearTypes.Images";
        public const string WearTypeDescriptionNS = "ToolWear.Assets.WearTypes.Descriptions";

        public const string TermsOfUseNS = "ToolWear.Assets.Terms";

        public const string AboutDocumentNS = "ToolWear.Assets.About";
        public const string InstructionDocumentNS = "ToolWear.Assets.Instructions";

        /// <summary>
        /// Key string, not display text.
        /// </summary>
        public const string CalibrationMessage = "CalibrationMessage";
        /// <summary>
        /// Being const, this value is copied into callers at compile time, so changing it needs
        /// those callers rebuilt.
        /// </summary>
        public const bool ShouldProposeAutomaticWearDetection = false;
    }
}
