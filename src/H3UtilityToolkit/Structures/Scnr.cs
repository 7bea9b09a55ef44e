/*
 * Reads a scenario tag's script table and script syntax table from a map file and turns the
 * scripts into ListView rows. The tag is found by its identity. Table counts and addresses are
 * then read at fixed offsets in its meta, and the addresses become file offsets by subtracting the
 * map magic. LoadScriptTable must run before ParseForListview, which reads the scripts array it
 * fills.
 */
using System;
using System.Extended;
using System.Windows.Forms;

namespace H3UtilityToolkit.Structures {
    public class Scnr {
        /// <summary>
        /// Backed by short, so the 16-bit value read from the file is cast directly. A value with
        /// no named member still casts, and ToString then shows the number.
        /// </summary>
        public enum ReturnType : short {
            UnParsed,
            SpecialForm,
            FunctionName,
            PassThrough,
            Void,
            Boolean,
            Real,
            Short,
            Long,
            String,
            script,
            string_id,
            unit_seat_mapping,
            trigger_volume,
            cutscene_flag,
            cutscene_camera_point,
            cutscene_title,
            cutscene_recording,
            device_group,
            ai,
            ai_command_list,
            ai_command_script,
            ai_behaviour,
            ai_orders,
            starting_profile,
            conversation,
            structure_bsp,
            navpoint,
            point_reference,
            style,
            hud_message,
            object_list,
            scenary,
            effect,
            unit,
            looping_sound,
            animation_graph,
            object_definition,
            bitmap,
            shader,
            UNK,
            render_model,
            structure_definition,
            lightmap_definition,
            game_difficulty,
            actor_type,
            hud_corner,
            model_state,
            value,
            network_event,
            value2,
            unit_name,
            vehicle_name,
            weapon_name,
            device_name,
            scenery_name,
            object_name,
        }
        public enum ScriptType : short {
            Startup,
            Dormant,
            Continuous,
            Static,
            Stub,
            Command_Script,
        }
        public struct Script {
            public String Name;
            public ScriptType ScriptType;
            public ReturnType ReturnType;
            public Int16 ExpressionIndex;
            public Int16 ChunkIndex;
        }
        public struct ScriptSyntax {
            public Int16 ExpressionID;
            public Int16 Identity;
            public Int16 ValueType;
            public Int16 ExpressionType;
            public Int16 SiblingPointer;
            public Int16 SiblingIndex;
            public Int32 ScriptStringOffset;
            public byte[] Value;
        }

        private Map __map__;
        private int __identity__;

        public Map Map { get { return __map__; } set { __map__ = value; } }
        public int Identity { get { return __identity__; } set { __identity__ = value; } }

        /// <summary>
        /// Read from the script table's header. tOffset already has the map magic subtracted.
        /// </summary>
        public int tSize, tOffset;
        public Script[] scripts;
        public ScriptSyntax[] scriptSyntaxes;
        
        public Scnr(Map map, int identity) { Map = map; Identity = identity; }
        /// <summary>
        /// Opens its own big-endian reader and closes it in the finally block even if reading
        /// throws.
        /// </summary>
        public void LoadScriptTable() {
            BitReader br = new BitReader(Map.FileName, Endian.Big);
            try { LoadScriptTable(br); }
            finally { br.Close(); }
        }
        public void LoadScriptTable(BitReader br) {
            int sIndex = Map.Tags.IndexOf(Identity);
            // An unknown identity returns without touching the arrays, so they keep any earlier
            // contents, or null.
            if (sIndex == -1) return;

            // Header layout from meta + 0x3E0: size, 8 skipped bytes, an address, 4 skipped bytes,
            // then the count and address of the script array.
            br.BaseStream.Position = Map.Tags.TagsList[sIndex].MetaOffset + 0x3E0;

            // Script Table
            tSize = br.ReadInt32();
            br.BaseStream.Position += 8;
            tOffset = br.ReadInt32() - Map.Header.MapMagic;
            br.BaseStream.Position += 4;

            int count = br.ReadInt32();
            int offset = br.ReadInt32() - Map.Header.MapMagic;

            br.BaseStream.Position = offset;
            scripts = new Script[count];
            for (int i = 0; i < count; i++) {
                Script s;
                // Entries lie back to back: a name read with a 32 argument, four shorts, then 12
                // skipped bytes.
                s.Name = br.ReadCString(32);
                s.ScriptType = (ScriptType)br.ReadInt16();
                s.ReturnType = (ReturnType)br.ReadInt16();
                s.ExpressionIndex = br.ReadInt16();
                s.ChunkIndex = br.ReadInt16();
                br.BaseStream.Position += 12;

                scripts[i] = s;
            }


            // The syntax table's count and address sit 0x4A4 into the scenario meta.
            br.BaseStream.Position = Map.Tags.TagsList[sIndex].MetaOffset + 0x4A4;
            count = br.ReadInt32();
            offset = br.ReadInt32() - Map.Header.MapMagic;

            br.BaseStream.Position = offset;
            scriptSyntaxes = new ScriptSyntax[count];
            for (int i = 0; i < count; i++) {
                ScriptSyntax ss;
                ss.ExpressionID = br.ReadInt16();
                ss.Identity = br.ReadInt16();
                ss.ValueType = br.ReadInt16();
                ss.ExpressionType = br.ReadInt16();
                ss.SiblingPointer = br.ReadInt16();
                ss.SiblingIndex = br.ReadInt16();
                ss.ScriptStringOffset = br.ReadInt32();
                // Value is kept as 4 raw bytes for the caller to interpret. The 4 skipped bytes
                // after it finish the entry, so each entry is 0x18 bytes.
                ss.Value = br.ReadBytes(4);
                br.BaseStream.Position += 4;

                scriptSyntaxes[i] = ss;
            }
        }

        /// <summary>
        /// One row per script: the name, then the script type and return type as sub-items. Calling
        /// this before a load leaves scripts null, and its Length then throws.
        /// </summary>
        public ListViewItem[] ParseForListview() {
            ListViewItem[] item = new ListViewItem[scripts.Length];
            for (int i = 0; i < scripts.Length; i++) {
                item[i] = new ListViewItem(scripts[i].Name);
                item[i].SubItems.Add(scripts[i].ScriptType.ToString());
                item[i].SubItems.Add(scripts[i].ReturnType.ToString());
            }
            return item;
        }
    }
}
