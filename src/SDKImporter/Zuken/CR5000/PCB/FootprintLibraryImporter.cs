/*
 * Imports a CR5000 footprint library into a newly created Altium PCB library document. Run creates
 * and saves an empty library, registers it with the workspace project if there is one, and looks
 * the library up by its destination path. It then removes the starting component, sets up layers
 * and imports the top-level primitives, all between the PCB server's PreProcess and PostProcess
 * calls, before saving and closing. ImportPrimitive picks a handler by primitive type; each
 * footprint becomes a new library component that its own primitives are imported into.
 * FootprintLibraryLayerMapAdjustor maps the still unmapped layer records to Altium layers and
 * reports whether any of them is empty.
 */
using CRLib.PCB;
using System;
using System.IO;
using SDKImporter.Zuken;
using SDKImporter.Zuken.CR5000;
using SDKImporter.Common;
using SDKImporter.LogReport;

namespace SDKImporter.Zuken.CR5000.PCB
{
    using PCB = global::PCB;

    /// <summary>
    /// 対応可能な対象　：FootprintLibrary
    /// </summary>
    internal class FootprintLibraryImporter : PCBDocumentImporter
    {
        #region プロパティ
        /// <summary>
        /// 現在のPCBライブラリーを取得する
        /// </summary>
        PCB.IPCB_Library PcbLibrary { get; set; }

        /// <summary>
        /// PCBライブラリーのボードを取得する
        /// </summary>
        protected override PCB.IPCB_Board AltiumBoard
        {
            get 
            {
                // The board is read from PcbLibrary on every access, so it depends on Run having
                // already assigned PcbLibrary through the path lookup; until then the property is
                // null.
                return PCB.IPCB_LibraryHelper.GetState_Board(PcbLibrary);
            }
        }

        /// <summary>
        /// Altium ドキュメント拡張子を取得する
        /// </summary>
        protected override string DocKind
        {
            get { return "PCBLIB"; } 
        }
        #endregion

        #region メソッド
        #region コンストラクター
        /// <summary>
        /// 初期化
        /// </summary>
        public FootprintLibraryImporter (
            Project project,
            CRLib.PCB.PCBFootprintLibrary footprintLibrary,
            ImporterOptions options
            ):base(project, footprintLibrary, options)
        {
        }
        #endregion

        #region PCBフッﾀﾟﾘﾗｲﾌﾞﾗﾘｰのフォーマットを取得する
        /// <summary>
        /// PCBフッﾀﾟﾘﾗｲﾌﾞﾗﾘｰのフォーマットを取得する
        /// </summary>
        protected override string FileFormat
        {
            get { return @"PCB Library Binary Files"; }
        }
        #endregion

        #region PCBフッﾀﾟﾘﾗｲﾌﾞﾗﾘｰのドキュメント取得
        /// <summary>
        /// PCBライブラリードキュメント取得
        /// </summary>
        protected CRLib.PCB.PCBFootprintLibrary FootprintLibrary
        {
            // The constructor only accepts a PCBFootprintLibrary and passes it to the base as the
            // document, so this cast reads it back as that type.
            get { return (CRLib.PCB.PCBFootprintLibrary)Document; }
        }
        #endregion

        #region public override void Run()
        /// <summary>
        /// PCBライブラリーをインポートする
        /// </summary>
        /// <param name="importStatus">本処理を実行する際の進捗状況ステータス</param>
        public override void Run(PCB.IHandler_Status importStatus)
        {
            // The base Run goes first; the progress message and the top log section come after it.
            base.Run(importStatus);
            StartProgress(String.Format("Importing {0} ...", Document.SrcFileName));

            //---ログ出力セクション開始        
            PCB.ILogSection topLogSection = Document.AddLogSection(
                String.Format(
                "Import Document - {0}",
                GetDestFileName(null)));

            // Only ImporterException is caught below; any other exception leaves Run without
            // reaching PostProcess, the final save, CloseDocument or StopProgress.
            try
            {
                //---Altium への空のPCBライブラリードキュメントを作成
                DXP.IServerDocument doc = CreateDocument(null);
                // Saving here writes the empty library to the destination file whose name is then
                // added to the project and used for the library lookup by path.
                SaveDocument(doc);

                // Without a workspace project, the import still runs, but the document is not
                // added as a source document.
                if (Project.WSMProject != null)
                {
                    Project.WSMProject.DM_AddSourceDocument(doc.GetFileName());
                }

                //＞ PCBライブラリーはGetPCBLibraryByPathを指定してあげないと取得できない
                PcbLibrary = PCB.IPCB_ServerInterfaceHelper
                    .GetPCBLibraryByPath(
                    GlobalVars.PCBServer,
                    GetDestFileName(null));

                //---ドキュメント取得して、フロントへ移行
                doc.Focus();

                //---PCBライブラリー操作開始
                GlobalVars.PCBServer.PreProcess();
                // Display units, component removal and layer setup all happen after PreProcess,
                // and layers are set up only once the starting component is gone.
                SetBoardDisplayUnits();

                //---ライブラリードキュメントを開いた時の現在のフッﾀﾟｰﾝを作図前に削除しておく
                PCB.IPCB_LibComponent currentLibComponent = PCB.IPCB_LibraryHelper.GetState_CurrentComponent(PcbLibrary);
                // If the library has no current component, nothing is removed and the import goes
                // on unchanged.
                if (currentLibComponent != null)
                {
                    PCB.IPCB_LibraryHelper.RemoveComponent(PcbLibrary, ref currentLibComponent);
                }

                SetupLayers();

                #region PCB図形をインポート
                // Top-level primitives go onto AltiumBoard; footprints among them are turned into
                // library components by ImportFootprint rather than being placed on the board.
                ImportPrimitives(AltiumBoard, Document.Container.Primitives, topLogSection);
                #endregion

                //---Altium データ更新して描画
                PcbLibrary.RefreshView();

                //---Altium ドキュメント表示、前面表示
                GlobalVars.Client.ShowDocument(doc);
                doc.Focus();

                //---PCBライブラリー操作終了
                GlobalVars.PCBServer.PostProcess();

                //---ドキュメント保存 & ドキュメントクローズ
                SaveDocument(doc);
                // The second save, after PostProcess, stores the imported content; the first save
                // held only the empty library. The document is closed only after that save.
                GlobalVars.Client.CloseDocument(doc);

                // StopProgress is reached only on the success path; the catch branch logs an error
                // instead.
                StopProgress(String.Format("Imported {0}", Document.SrcFileName));
            }
            catch (ImporterException cause)
            {
                // The message puts the source file name and the exception message on separate
                // lines. Steps after the failure point are skipped, and this error is the only
                // entry added for the failure.
                string ErrorDetail = string.Format(
                    "Document importing critical error\n File : {0}\n {1}"
                    , Document.SrcFileName
                    , cause.Message);

                // ログ段落にエラーログを追加
                IZukenLogSection zukenSection = topLogSection as IZukenLogSection;
                zukenSection.AddError(ErrorDetail);
            }
        }
        #endregion

        #region 図形の追加
        /// <summary>
        /// 図形の追加
        /// 対応する図形を Altium コンテナーへ追加する
        /// </summary>
        /// <param name="altiumContainer"></param>
        /// <param name="altiumPrimitive"></param>
        /// <param name="zukenPrimitive"></param>
        protected override void AddPrimitiveToContainer(PCB.IPCB_Primitive altiumContainer, PCB.IPCB_Primitive altiumPrimitive, CRLib.PCB.PCBPrimitive zukenPrimitive)
        {
            // A container is accepted only when it has no object ID and is viewable as a
            // component; it is then treated as an IPCB_Group. Any other container throws.
            if (PCB.IPCB_PrimitiveHelper.GetState_ObjectID(altiumContainer) == PCB.TObjectId.eNoObject
                && PCB.IPCB_PrimitiveHelper.GetState_ViewableObjectID(altiumContainer) == PCB.TViewableObjectID.ePCBViewableComponent)
            {
                ((PCB.IPCB_Group)altiumContainer).AddPCBObject(altiumPrimitive);
                // Returning here skips the throw for the accepted container kind.
                return;
            }

            throw new ZukenException(
                "Unknown container type: " + altiumContainer.GetState_ObjectIDString());
        }
        #endregion

        #region protected override bool ImportPrimitive (PCB.IPCB_Primitive pcbContainer, CRLib.PCB.PCBPrimitive primitive, PCB.ILogSection logSection)
        /// <summary>
        /// PCBライブラリー図形をインポートし、インポートログを出力する
        /// </summary>
        /// <param name="pcbContainer">図形を追加するAltiumオブジェクト</param>
        /// <param name="primitive">インポートするPCBライブラリー図形</param>
        /// <param name="logSection">インポートログセクション</param>
        /// <returns>インポートできたか</returns>
        protected override bool ImportPrimitive(PCB.IPCB_Primitive pcbContainer, CRLib.PCB.PCBPrimitive primitive, PCB.ILogSection logSection)
        {
            // For unknown types result stays false, so such a primitive gets both the error entry
            // and the "was not imported" event.
            bool result = false;
            #region IF文　 >>＞＞　フッﾀﾟﾘﾗｲﾌﾞﾗﾘー
            if (primitive is CRLib.PCB.PCBFootprint)
            {
                // ImportFootprint creates its own library component and does not use pcbContainer
                // to place it.
                result = ImportFootprint(pcbContainer, (CRLib.PCB.PCBFootprint)primitive, logSection);
            }
            else if (primitive is CRLib.PCB.PCBFootprintPin)
            {
                result = ImportPin(pcbContainer, (CRLib.PCB.PCBFootprintPin)primitive, logSection);
            }
            else if(primitive is CRLib.PCB.PCBLine)
            {
                result = ImportLine(pcbContainer, (CRLib.PCB.PCBLine)primitive);
            }
            else if (primitive is CRLib.PCB.PCBFootprintFpad)
            {
                result = ImportPad(pcbContainer, (CRLib.PCB.PCBFootprintFpad)primitive, logSection);
            }
            else if (primitive is CRLib.PCB.PCBArea)
            {
                result = ImportArea(pcbContainer, (CRLib.PCB.PCBArea)primitive);
            }
            else if (primitive is CRLib.PCB.PCBText)
            {
                result = ImportText(pcbContainer, (CRLib.PCB.PCBText)primitive);
            }
            else if (primitive is CRLib.PCB.PCBSurface)
            {
                result = ImportSurface(pcbContainer, (CRLib.PCB.PCBSurface)primitive);
            }
            else if (primitive is CRLib.PCB.PCBDimension)
            {
                // Dimensions receive null in place of the log section, unlike pins, pads and
                // padstacks.
                result = ImportDimension(pcbContainer, (CRLib.PCB.PCBDimension)primitive, null);
            }
            else if (primitive is CRLib.PCB.PCBFootprintFpadstack)
            {
                result = ImportPadstack(pcbContainer, (CRLib.PCB.PCBFootprintFpadstack)primitive, logSection);
            }
            #endregion 
            else
            {
                // 未定義オブジェクトに対しては、未定義だった事を表示する
                (logSection as IZukenLogSection).AddError("Cannot import primitive: {0}.", primitive);
            }

            #region インポートログ表示
            // インポートログを表示し、
            if (result)
            {
                (logSection as IZukenLogSection).AddEvent("{0} was successfully imported.", primitive);
            }
            else
            {
                (logSection as IZukenLogSection).AddEvent("{0} was not imported.", primitive);
            }
            #endregion

            return result;
        }
        #endregion

        #region private bool ImportFootprint (PCB.IPCB_Primitive pcbContainer, CRLib.PCB.PCBFootprint footprint, PCB.ILogSection section)
        /// <summary>
        /// フッﾀﾟｰを新しいライブラリーコンポーネントとしてインポートする
        /// </summary>
        /// <param name="pcbContainer"></param>
        /// <param name="footprint">インポートするフッﾀﾟｰ</param>
        /// <param name="section">インポートログセクション</param>
        /// <returns>インポートできたか</returns>
        private bool ImportFootprint(PCB.IPCB_Primitive pcbContainer, CRLib.PCB.PCBFootprint footprint, PCB.ILogSection section)
        {
            #region フッﾀﾟｰ名取得
            // compGrp is the new component that all of this footprint's primitives are imported
            // into.
            var compGrp = PCB.IPCB_LibraryHelper.CreateNewComponent(PcbLibrary);
            // The pattern name is the footprint name passed through the library's
            // GetUniqueCompName.
            string footprintName = PcbLibrary.GetUniqueCompName(footprint.Name);
            compGrp.SetState_Pattern(footprintName);
            #endregion

            // ログ出力セクション
            var footprintSection = (section as IZukenLogSection).AddSubSection(
                    "{0} importing.", footprint);

            //　フッﾀﾟｰの図形をインポート
            try
            {
                //--- 図形インポート、
                return ImportPrimitives(compGrp, footprint.Primitives, footprintSection);
            }
            catch 
            {
                // The catch runs the same ImportPrimitives call a second time with the same
                // component and log section; its result, or its exception, is what the caller
                // receives.
                return ImportPrimitives(compGrp, footprint.Primitives, footprintSection);
            }
        }
        #endregion

        #region パッドスタックがビアか
        /// <summary>
        /// パッドスタックがビアかを返す
        /// </summary>
        /// <param name="padstack"></param>
        /// <returns></returns>
        protected override bool IsPadstackIsVia(CRLib.PCB.PCBPadstack padstack)
        {
            // This override only accepts footprint padstacks; for any other PCBPadstack the cast
            // throws InvalidCastException.
            var fpadstack = (CRLib.PCB.PCBFootprintFpadstack)padstack;

            // A padstack without FootprintPadstack data is never reported as a via.
            if (fpadstack.FootprintPadstack != null)
            {
                // A buildup flag set to true returns at once; false or unset falls through to the
                // through-mode check. For example, IsBuildupVia false with ThroughMode THROUGH
                // still returns true.
                if (fpadstack.FootprintPadstack.IsBuildupVia.HasValue)
                {
                    if (padstack.FootprintPadstack.IsBuildupVia.Value == true)
                    {
                        //---ビルドアップビア
                        return true;
                    }
                }

                if (fpadstack.FootprintPadstack.ThroughMode == CRLib.PCB.FootprintPadstackThroughMode.THROUGH) { return true; };
            }

            return false;
        }
        #endregion
        #endregion
    }

    #region レイヤー状態設定
    /// <summary>
    /// レイヤー状態設定
    /// </summary>
    internal class FootprintLibraryLayerMapAdjustor : LayerMapAdjustor
    {
        /// <summary>
        /// レイヤー状態設定
        /// </summary>
        /// <param name="layerMap"></param>
        /// <param name="footprintLibrary"></param>
        /// <param name="availableLayers"></param>
        /// <param name="usedLayers"></param>
        public FootprintLibraryLayerMapAdjustor(LayerMappingDataSource layerMap, CRLib.PCB.PCBFootprintLibrary footprintLibrary, PCB.IPCB_LayerSet availableLayers, PCB.IPCB_LayerSet usedLayers)
            :base(layerMap, footprintLibrary, availableLayers, usedLayers)
        {}

        /// <summary>
        /// レイヤー状態設定
        /// </summary>
        /// <returns></returns>
        public override bool Adjust()
        {
            bool anyEmptyLayer = false;
            foreach (LayerMappingRecord record in LayerMap)
            {
                // Only records that are not yet mapped and that carry a Zuken layer are handled;
                // records that are already mapped keep their mapping.
                if (!record.IsMapped && (record.ZukenLayer != null))
                {
                    // レイヤーフルネームで検索
                    string layerName = record.ZukenLayer.FullName;
                    // The layer is looked up again by full name in the document; a result that is
                    // not a PCBFootprintLayer makes the as-cast null, and the record stays
                    // unmapped.
                    CRLib.PCB.PCBFootprintLayer crLayer =
                        Document.FindLayerByFullName(layerName) as CRLib.PCB.PCBFootprintLayer;

                    if (crLayer != null)
                    {
                        PCB.V7_Layer layerV7 = AltiumLayerByFootprintLayer(crLayer);
                        // Because of the short-circuit, IsEmptyLayer is no longer called once an
                        // empty layer has been seen. The mapping below is set whether or not the
                        // layer is empty; emptiness only affects the return value.
                        anyEmptyLayer = anyEmptyLayer || IsEmptyLayer(layerV7);
                        SetLayerMapping(record, layerV7);
                    }
                }
            }
            // Returns true when none of the newly mapped layers is empty, which includes the case
            // where no record needed mapping.
            return !anyEmptyLayer;
        }
    }
    #endregion
}
