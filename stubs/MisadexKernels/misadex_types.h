/* Native layouts of the structs MISADEX.SM marshals to the acoustic kernels.
 * Written field for field from 003_MISADEXSM/src/Marshallers (same order, same types;
 * IntPtr fields are emxArray or struct pointers; Pack = 1 structs are packed here too). */
#ifndef MISADEX_TYPES_H
#define MISADEX_TYPES_H
#include <stdint.h>
typedef uint8_t uint8_T; typedef uint16_t uint16_T; typedef int16_t int16_T;
typedef int32_t int32_T; typedef uint32_t uint32_T;

/* Marshallers/ACOU_METRICS_SET.cs */
typedef struct {
    uint8_T average_percentiles;
    double perc_ref;
    uint8_T pondFR_YN;
    uint8_T pondSPL_YN;
    double SPL_calc_band[2];
    double FR_check_band[2];
    uint16_T env_width;
} ACOU_METRICS_SET;

/* Marshallers/ALLOWED_SPLAY.cs */
typedef struct {
    void *values;
} ALLOWED_SPLAY;

/* Marshallers/AMBIENT_PARAM.cs */
typedef struct {
    double T;
    double T_ratio;
    double p_ratio;
    double f_rN;
    double f_rO;
    double c;
} AMBIENT_PARAM;

/* Marshallers/AREA.cs */
typedef struct {
    void *testpoints_xyz;
    void *SPL_neut;
    void *SPL_delays;
    void *SPL_targ_nom;
    void *SPL_targ_blend;
    void *SPL_targ_calc;
    void *FRs_dB_neut;
    void *FRs_pha_neut;
    void *FRs_dB_delays;
    void *FRs_pha_delays;
    void *FRs_targ_dB_nom;
    void *FRs_targ_pha_nom;
    void *FRs_targ_dB_blend;
    void *FRs_targ_pha_blend;
    void *FRs_targ_dB_calc;
    void *FRs_targ_pha_calc;
} AREA;

/* Marshallers/AREAS_SEGM.cs */
typedef struct {
    void *segm;
} AREAS_SEGM;

/* Marshallers/AREAS_TESTPOINTS.cs */
typedef struct {
    void *points;
} AREAS_TESTPOINTS;

/* Marshallers/AREAS_TESTPOINTS_SPL.cs */
typedef struct {
    void *points;
    void *previousSpls;
    void *targetSpls;
    uint8_T audienceAvoid;
} AREAS_TESTPOINTS_SPL;

/* Marshallers/ARRAY_GEOM.cs */
typedef struct {
    void *whos;
    void *Y_Z_ang;
} ARRAY_GEOM;

/* Marshallers/BAR.cs */
typedef struct {
    void *name;
    double width;
    double depth;
    double height;
    double front_overhang;
    double weight;
    double rig_added_weight;
    double mass_center_coord[3];
    double pivot_sup[2];
    double pivot_inf[2];
    double reg_point[2];
    double pivot_width;
    double reg_width;
    double pullup_rig_coord[2];
    uint8_T pullup_YN;
    uint8_T inhibit_PTV;
    uint16_T holes_N;
    void *holes_names;
    void *rig_holes_Y;
    void *rig_holes_Z;
    double front_tip[2];
    double rear_tip[2];
    double ballast_pos[2];
    double ballast_max_weight;
    uint8_T ballast_YN;
    void *compat_sys;
    void *payload_cases;
    void *payload_values;
    void *STL;
} BAR;

/* Marshallers/CLUSTER.cs */
typedef struct {
    void *name;
    void *pos;
    void *sys_N;
    void *sys_ind;
    void *sys_pos;
    uint16_T inp_filter_ind;
    uint8_T elements_filter_YN;
    void *Gpreset_inds;
    void *Ipreset_inds;
    void *sys_gains;
    void *sys_delays;
    uint16_T multi_filter_ind;
} CLUSTER;

/* Marshallers/CLUSTER_MAP.cs */
typedef struct {
    void *L_points;
    void *complex_values;
} CLUSTER_MAP;

/* Marshallers/CLU_INP_FILT.cs */
typedef struct {
    void *FRs;
} CLU_INP_FILT;

/* Marshallers/C_SECT.cs */
typedef struct {
    void *points;
    void *dist;
} C_SECT;

/* Marshallers/C_SYS.cs */
typedef struct {
    void *source_N;
    void *source_positions;
    void *source;
    void *sou_bandXX;
    void *source_flip;
    void *source_rot;
    void *Gsou_fil;
    void *Ginp_fil;
    void *Gdir_preset;
    void *Iinp_fil;
    void *Iext_set;
} C_SYS;

/* Marshallers/C_SYS_BALLON.cs */
typedef struct {
    void *LFRs;
    void *ang;
    void *on_axis_FR_NtF;
    uint16_T dir_ind;
    uint16_T symm;
} C_SYS_BALLON;

/* Marshallers/C_SYS_GSOURCE_FILTER.cs */
typedef struct {
    void *FR;
} C_SYS_GSOURCE_FILTER;

/* Marshallers/C_SYS_INPUT_FILTER.cs */
typedef struct {
    void *FR;
    uint16_T bandXX[2];
} C_SYS_INPUT_FILTER;

/* Marshallers/C_SYS_SOURCE.cs */
typedef struct {
    void *input_steps;
    void *FR_1V1m_bandlim;
    void *ball;
    void *MIV_curve;
    void *impedance_curve;
} C_SYS_SOURCE;

/* Marshallers/ClusterFilterMarshaller.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
} emxArray_CLU_INP_FILT;

/* Marshallers/DIM.cs */
typedef struct {
    void *source;
    void *Gsou_fil;
    void *Ginp_fil;
    void *Iinp_fil;
    void *Iext_set;
    uint16_T source_N[2];
    uint16_T source_positions[2];
    uint16_T sou_bandXX[2];
    uint16_T Gdir_preset[2];
} DIM;

/* Marshallers/DIM_BALLON.cs */
typedef struct {
    uint16_T LFRs[2];
    uint16_T ang[2];
    uint16_T on_axis_FR_NtF[2];
    uint16_T dir_ind[2];
    uint16_T symm[2];
} DIM_BALLON;

/* Marshallers/DIM_EXTERNAL_SET.cs */
typedef struct {
    uint16_T filt_groups_N[2];
    uint16_T filt_groups[2];
    uint16_T filt_groups_pos[2];
    uint16_T filt_groups_names[2];
    uint16_T groups_families_N[2];
    uint16_T groups_families[2];
    uint16_T groups_families_names[2];
} DIM_EXTERNAL_SET;

/* Marshallers/DIM_GSOURCE_FILTER.cs */
typedef struct {
    uint16_T FR[2];
} DIM_GSOURCE_FILTER;

/* Marshallers/DIM_INPUT_FILTER.cs */
typedef struct {
    uint16_T FR[2];
    uint16_T bandXX[2];
} DIM_INPUT_FILTER;

/* Marshallers/DIM_SOURCE.cs */
typedef struct {
    uint16_T input_steps[2];
    uint16_T FR_1V1m_bandlim[2];
    void *ball;
    uint16_T MIV_curve[2];
    uint16_T impedance_curve[2];
} DIM_SOURCE;

/* Marshallers/ELEC_ARRAY_SET.cs */
#pragma pack(push, 1)
typedef struct {
    double inp_gain_dB;
    double inp_delay;
    uint16_T inp_filter_ind;
    uint8_T elements_filter_YN;
    void *Gpreset_inds;
    void *Ipreset_inds;
    uint16_T multi_filter_ind;
    void *ampli_chann_inds;
    void *ampli_gains_dB;
    void *sys_gains_dB;
    void *sys_delays;
} ELEC_ARRAY_SET;
#pragma pack(pop)

/* Marshallers/ELEC_POINT_SOURCE_SET.cs */
#pragma pack(push, 1)
typedef struct {
    double inp_gain_dB;
    double inp_delay;
    uint8_T invert_polarity_YN;
    uint16_T inp_filter_ind;
    uint8_T elements_filter_YN;
    void *Gpreset_inds;
    void *Ipreset_inds;
    uint16_T multi_filter_ind;
    void *ampli_chann_inds;
    void *ampli_gains_dB;
    void *sys_gains_dB;
    void *sys_delays;
} ELEC_POINT_SOURCE_SET;
#pragma pack(pop)

/* Marshallers/ELEC_SUBSTACK_SET.cs */
#pragma pack(push, 1)
typedef struct {
    void *Gpreset_inds;
    void *Ipreset_inds;
    void *units_gains_dB;
    void *units_delays;
    void *units_pol_inv;
} ELEC_SUBSTACK_SET;
#pragma pack(pop)

/* Marshallers/ELEC_SUBWARRAY_SET.cs */
#pragma pack(push, 1)
typedef struct {
    double inp_gain_dB;
    double inp_delay;
    uint16_T inp_filter_ind;
    void *confs_gains_dB;
    void *confs_delays;
    uint16_T multi_filter_ind;
    void *elec_subwconf_set;
} ELEC_SUBWARRAY_SET;
#pragma pack(pop)

/* Marshallers/ELEC_SUBWCONF_SET.cs */
#pragma pack(push, 1)
typedef struct {
    void *stacks_gains_dB;
    void *stacks_delays;
    void *stacks_polinv;
    uint16_T multi_filter_ind;
    ELEC_SUBSTACK_SET elec_subwstack_set1;
    ELEC_SUBSTACK_SET elec_subwstack_set2;
    void *ampli_channels;
    void *ampli_gains_dB;
} ELEC_SUBWCONF_SET;
#pragma pack(pop)

/* Marshallers/ElementFiltersMarshaller.cs */
typedef struct {
    void *FRs;
} CLU_ELEMENTS_FILT;

/* Marshallers/ElementFiltersMarshaller.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_CLU_ELEMENTS_FILT;

/* Marshallers/MECH_ARRAY_SET.cs */
#pragma pack(push, 1)
typedef struct {
    void *bar_inds;
    void *box_inds;
    void *box_N;
    uint16_T Gel_N;
    uint8_T flown_stack;
    double main_bar_coord[5];
    void *allowed_splay;
    void *splay_inds;
    void *Gpreset_inds;
} MECH_ARRAY_SET;
#pragma pack(pop)

/* Marshallers/MECH_POINT_SOURCE_SET.cs */
#pragma pack(push, 1)
typedef struct {
    void *box_inds;
    void *box_N;
    double main_ref_coord[6];
    void *sys_pos;
} MECH_POINT_SOURCE_SET;
#pragma pack(pop)

/* Marshallers/MECH_SUBSTACK_SET.cs */
#pragma pack(push, 1)
typedef struct {
    uint16_T units_N;
    void *sub_ind;
    uint8_T horiz_pack;
    double hor_spacing;
    void *reversed;
    void *Gpreset_inds;
    uint16_T calc_G_D;
} MECH_SUBSTACK_SET;
#pragma pack(pop)

/* Marshallers/MECH_SUBWARRAY_SET.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    double center_coord[4];
    uint8_T symmetry;
    uint16_T confs_N;
    uint8_T param_phys_arc;
    uint8_T param_elec_arc;
    double phys_arc_ang;
    double elec_arc_ang;
    uint16_T elec_arc_mode;
    double basic_spacing;
    void *spacing_adjust;
    uint16_T orientation_mode;
    void *mech_subwconf_set;
} MECH_SUBWARRAY_SET;
#pragma pack(pop)

/* Marshallers/MECH_SUBWCONF_SET.cs */
#pragma pack(push, 1)
typedef struct {
    uint16_T type;
    uint16_T stacks_N;
    void *dist1;
    double dist2;
    double ang1;
    double ang2;
    void *reversed;
    MECH_SUBSTACK_SET mech_subwstack_set1;
    MECH_SUBSTACK_SET mech_subwstack_set2;
} MECH_SUBWCONF_SET;
#pragma pack(pop)

/* Marshallers/MULTICHANNEL_FILTER.cs */
#pragma pack(push, 1)
typedef struct {
    void *sys_type_inds;
    void *FRs;
    void *delays;
} MULTICHANNEL_FILTER;
#pragma pack(pop)

/* Marshallers/MULTICHANNEL_FILTER_REAL.cs */
#pragma pack(push, 1)
typedef struct {
    void *sys_type_inds;
    void *FRs;
    void *delays;
    uint8_T delays_included_YN;
    double sample_rate;
    uint16_T taps_N;
    void *FIRs;
} MULTICHANNEL_FILTER_REAL;
#pragma pack(pop)

/* Marshallers/PLOT_DATA.cs */
#pragma pack(push, 1)
typedef struct {
    void *freqs;
    void *delays;
    void *FRs_filters_dB;
    void *FRs_filters_pha;
    void *dump_factor;
    void *headrooms;
    void *headrooms_whos;
    void *AREAS;
} PLOT_DATA;
#pragma pack(pop)

/* Marshallers/PLOT_DATA_AUTOSHADEv1.cs */
#pragma pack(push, 1)
typedef struct {
    void *distances;
    void *neut_SPLs;
    void *targ_SPLs;
    void *SPLs_gains;
    void *neut_FRs_dB;
    void *FRs_dB_gains;
} PLOT_DATA_AUTOSHADEv1;
#pragma pack(pop)

/* Marshallers/PTG_ASSEMBLY.cs */
#pragma pack(push, 1)
typedef struct {
    double Top_Grid_Weight;
    double Top_Grid_CoG_Dist;
    double Top_Grid_Length;
    double Top_Hoist_Fixed_Weight;
    double Top_Hoist_CoG_Fixed_Dist;
    double Top_Hoist_Fixed_Length;
    double Bot_Hoist_Fixed_Weight;
    double Bot_Hoist_CoG_Fixed_Dist;
    double Bot_Hoist_Fixed_Length;
    double Hoist_Chain_Bag_Dist;
    double Unext_Chain_CoG_Dist;
    double Total_Chain_Weight;
    double Maximum_Chain_Length;
    double Minimum_Chain_Length;
    double Maximum_Tension_Rating;
    double Tension_Buffer;
    double Bot_Grid_Assy_Weight;
    double Bot_Grid_CoG_Dist;
    double Bot_Grid_Assy_Length;
} PTG_ASSEMBLY;
#pragma pack(pop)

/* Marshallers/SECT.cs */
#pragma pack(push, 1)
typedef struct {
    void *points;
    uint16_T group_inds;
} SECT;
#pragma pack(pop)

/* Marshallers/SEGM.cs */
#pragma pack(push, 1)
typedef struct {
    void *segm;
} SEGM;
#pragma pack(pop)

/* Marshallers/STL.cs */
#pragma pack(push, 1)
typedef struct {
    void *filename;
} STL;
#pragma pack(pop)

/* Marshallers/SUBWARRAY_DATALIST.cs */
#pragma pack(push, 1)
typedef struct {
    void *whos;
    void *elec_set;
    void *elec_G_D;
    void *XYZ_ang;
} SUBWARRAY_DATALIST;
#pragma pack(pop)

/* Marshallers/SYS_BOX.cs */
#pragma pack(push, 1)
typedef struct {
    uint16_T box_type;
    double width;
    double depth;
    double height;
    double vert_shrink;
    double hor_shrink;
    double weight;
    uint8_T rot_junct;
    double rot_junct_length;
    double mass_center_coord[3];
    double pivot_sup[2];
    double pivot_inf[2];
    double reg_point[2];
    double pivot_width;
    double reg_width;
    double payload;
    void *compat_sys;
    void *compat_bar;
    void *STL;
} SYS_BOX;
#pragma pack(pop)

/* Marshallers/SYS.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    SYS_BOX box;
    double nom_disp_ang[2];
    void *source_N;
    void *source_names;
    void *source_positions;
    void *sou_band48;
    void *source_flip;
    void *source_rot;
    void *source;
    uint16_T Gpreset_N;
    void *Gpreset_name;
    void *Gsou_fil;
    void *Gdir_preset;
    void *Ginp_fil;
    uint16_T Ipreset_N[2];
    void *Ipreset_name;
    void *Iinp_fil;
    void *Iext_set;
} SYS;
#pragma pack(pop)

/* Marshallers/SYS_BALLON.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    uint16_T symm;
    void *ang;
    void *on_axis_LFR;
    void *DLFRs;
} SYS_BALLON;
#pragma pack(pop)

/* Marshallers/SYS_COMPATIBLE.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    void *splay_flo_names;
    void *splay_flo;
    uint8_T flo_YN;
    void *splay_sta_names;
    void *splay_sta;
    uint8_T sta_YN;
} SYS_COMPATIBLE;
#pragma pack(pop)

/* Marshallers/SYS_EXTERNAL_SET.cs */
#pragma pack(push, 1)
typedef struct {
    uint16_T filt_groups_N;
    void *filt_groups;
    void *filt_groups_pos;
    void *filt_groups_names;
    uint16_T groups_families_N;
    void *groups_families;
    void *groups_families_names;
} SYS_EXTERNAL_SET;
#pragma pack(pop)

/* Marshallers/SYS_GSOURCE_FILTER.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    void *band_lim_LFR;
} SYS_GSOURCE_FILTER;
#pragma pack(pop)

/* Marshallers/SYS_INPUT_FILTER.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    void *LIR;
    void *LFR;
    uint16_T band48[2];
} SYS_INPUT_FILTER;
#pragma pack(pop)

/* Marshallers/SYS_SOURCE.cs */
#pragma pack(push, 1)
typedef struct {
    void *name;
    float nom_imp;
    uint16_T pow_hand;
    void *input_steps;
    void *sensLFR_bandlim;
    void *MIV_curve;
    void *impedance_curve;
    void *ball;
} SYS_SOURCE;
#pragma pack(pop)

/* Marshallers/cint16_T.cs */
#pragma pack(push, 1)
typedef struct {
    int16_T re;
    int16_T im;
} cint16_T;
#pragma pack(pop)

/* Marshallers/creal32_T.cs */
#pragma pack(push, 1)
typedef struct {
    float re;
    float im;
} creal32_T;
#pragma pack(pop)

/* Marshallers/creal_T.cs */
#pragma pack(push, 1)
typedef struct {
    double re;
    double im;
} creal_T;
#pragma pack(pop)

/* Marshallers/emxArray_ALLOWED_SPLAY.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_ALLOWED_SPLAY;

/* Marshallers/emxArray_AREAS.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_AREAS;

/* Marshallers/emxArray_AREAS_SEGM.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_AREAS_SEGM;

/* Marshallers/emxArray_AREAS_TESTPOINTS.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_AREAS_TESTPOINTS;

/* Marshallers/emxArray_ARRAY_GEOM.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_ARRAY_GEOM;

/* Marshallers/emxArray_BAR.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_BAR;

/* Marshallers/emxArray_BOX.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_BOX;

/* Marshallers/emxArray_CLUSTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_CLUSTER;

/* Marshallers/emxArray_C_SECT.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SECT;

/* Marshallers/emxArray_C_SYS.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SYS;

/* Marshallers/emxArray_C_SYS_BALLON.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SYS_BALLON;

/* Marshallers/emxArray_C_SYS_GSOURCE_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SYS_GSOURCE_FILTER;

/* Marshallers/emxArray_C_SYS_INPUT_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SYS_INPUT_FILTER;

/* Marshallers/emxArray_C_SYS_SOURCE.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_C_SYS_SOURCE;

/* Marshallers/emxArray_DIM_BALLON.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_DIM_BALLON;

/* Marshallers/emxArray_DIM_EXTERNAL_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_DIM_EXTERNAL_SET;

/* Marshallers/emxArray_DIM_GSOURCE_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_DIM_GSOURCE_FILTER;

/* Marshallers/emxArray_DIM_INPUT_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_DIM_INPUT_FILTER;

/* Marshallers/emxArray_DIM_SOURCE.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_DIM_SOURCE;

/* Marshallers/emxArray_ELEC_ARRAY_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_ELEC_ARRAY_SET;

/* Marshallers/emxArray_ELEC_SUBWCONF_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_ELEC_SUBWCONF_SET;

/* Marshallers/emxArray_MECH_ARRAY_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_MECH_ARRAY_SET;

/* Marshallers/emxArray_MECH_SUBWCONF_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_MECH_SUBWCONF_SET;

/* Marshallers/emxArray_MULTICHANNEL_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_MULTICHANNEL_FILTER;

/* Marshallers/emxArray_SECT.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SECT;

/* Marshallers/emxArray_SEGM.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SEGM;

/* Marshallers/emxArray_STL.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_STL;

/* Marshallers/emxArray_SYS_BALLON.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_BALLON;

/* Marshallers/emxArray_SYS_COMPATIBLE.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_COMPATIBLE;

/* Marshallers/emxArray_SYS_EXTERNAL_SET.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_EXTERNAL_SET;

/* Marshallers/emxArray_SYS_GSOURCE_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_GSOURCE_FILTER;

/* Marshallers/emxArray_SYS_INPUT_FILTER.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_INPUT_FILTER;

/* Marshallers/emxArray_SYS_SOURCE.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_SYS_SOURCE;

/* Marshallers/emxArray_boolean_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_boolean_T;

/* Marshallers/emxArray_char_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_char_T;

/* Marshallers/emxArray_cint16_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_cint16_T;

/* Marshallers/emxArray_common.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_common;

/* Marshallers/emxArray_creal32_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_creal32_T;

/* Marshallers/emxArray_creal_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_creal_T;

/* Marshallers/emxArray_int16_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_int16_T;

/* Marshallers/emxArray_real32_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_real32_T;

/* Marshallers/emxArray_real_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_real_T;

/* Marshallers/emxArray_uint16_T.cs */
typedef struct {
    void *data;
    void *size;
    int32_T allocatedSize;
    int32_T numDimensions;
    uint8_T canFreeData;
} emxArray_uint16_T;

#endif
