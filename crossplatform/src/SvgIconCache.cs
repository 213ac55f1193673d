/*
 * Returns an image stream for a file-type key. It looks the key up in a JSON index under local app
 * data, serves a pre-rendered PNG if one exists, and otherwise renders the mapped SVG into PNGs,
 * downloading the index or the SVG from IconStoreUrl when they are missing. Misses and errors fall
 * back to bundled images. RefreshIcons runs as a self-rescheduling background pass that
 * re-downloads the index and re-fetches and re-renders icons whose flag changed. Every path built
 * from an index entry is checked by IsInsideFolder before use.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using syrinex.logger;
using syrinex.platform;
using syrinex.ui.helper;
using NGraphics;

internal class SvgIconCache {
    public async Task<Stream> GetIconStreamAsync(string sourceFile, bool isAlternate, bool isHighRes) {
        // Any exception in the lookup, download or render chain is caught here, so callers always
        // get a stream and never an exception.
        try {
            // All paths are rebuilt on each call from LocalAppDataFolder, and nothing is cached in
            // fields.
            string dataPath = Path.Combine(PlatformSupport.LocalAppDataFolder, Module.aa<string>(-247994170));
            string iconsPath = Path.Combine(dataPath, Module.w<string>(382091682));
            string indexPath = Path.Combine(iconsPath, Module.v<string>(1871893558));
            string json = null;
            IconMapping mapping = null;
            string iconPath;
            if (File.Exists(indexPath)) {
                json = File.ReadAllText(indexPath);
                if (!string.IsNullOrEmpty(json)) {
                    // Takes the first index entry whose extensions list contains sourceFile,
                    // compared ordinally and so case-sensitively. A key that differs only in case
                    // matches nothing, and mapping stays null.
                    mapping = WebHelpers.DeserializeJson<IconSetResponse>(json).icons.Where(icon => icon.extensions.Contains(sourceFile, StringComparer.Ordinal)).FirstOrDefault();
                    // Rejects icon names such as "../x" that resolve outside the icons folder, so
                    // an index entry cannot make this method read or write elsewhere.
                    if (mapping != null && IsInsideFolder(iconsPath, Path.Combine(iconsPath, mapping.icon))) {
                        iconPath = Path.Combine(iconsPath, mapping.icon);
                        string iconName = Path.GetFileNameWithoutExtension(iconPath);
                        // The nested conditional picks one of four suffixes: alternate high-res,
                        // alternate low-res, normal high-res or normal low-res.
                        string renderedName = isAlternate ? isHighRes ? iconName + Module.ae<string>(1331410834) : iconName + Module.z<string>(-1499335027) : isHighRes ? iconName + Module.aa<string>(-693131634) : iconName + Module.ad<string>(1964050118);
                        string renderedPath = Path.Combine(iconsPath, renderedName);
                        if (File.Exists(renderedPath)) {
                            byte[] renderedBytes = File.ReadAllBytes(renderedPath);
                            // An empty rendered file counts as absent, and the method falls
                            // through to rendering from the SVG.
                            if (renderedBytes.Length > 0) {
                                return new MemoryStream(renderedBytes);
                            }
                        }

                        // With the SVG already on disk it is rendered directly. Otherwise it is
                        // downloaded first, and a failed download drops to the fallback below.
                        if (File.Exists(iconPath)) {
                            return LoadRenderedIcon(iconPath, isAlternate, isHighRes);
                        }

                        if (await DownloadFileAsync(mapping.icon, iconPath)) {
                            return LoadRenderedIcon(iconPath, isAlternate, isHighRes);
                        }
                    }

                    // Reached when no entry matches, the path is rejected or the download fails.
                    // The alternate flag selects which bundled image is returned.
                    return !isAlternate ? ImageProviderExtension.ResolveImageStream(Module.u<string>(-1643754183)) : ImageProviderExtension.ResolveImageStream(Module.ab<string>(464674047));
                }
            }

            // Reached when the index file is absent or empty. It is downloaded once and the lookup
            // is repeated a single time.
            if (!await DownloadFileAsync(Module.q<string>(1216959070), indexPath)) {
                return !isAlternate ? ImageProviderExtension.ResolveImageStream(Module.ae<string>(1305313593)) : ImageProviderExtension.ResolveImageStream(Module.ae<string>(1450474108));
            }

            json = File.ReadAllText(indexPath);
            // A malformed index throws here and ends in the catch at the bottom.
            mapping = WebHelpers.DeserializeJson<IconSetResponse>(json).icons.Where(icon => icon.extensions.Contains(sourceFile, StringComparer.Ordinal)).FirstOrDefault();
            if (mapping != null && IsInsideFolder(iconsPath, Path.Combine(iconsPath, mapping.icon))) {
                iconPath = Path.Combine(iconsPath, mapping.icon);
                // Unlike the cached branch, this path downloads the SVG even if a copy already
                // exists.
                if (await DownloadFileAsync(mapping.icon, iconPath)) {
                    return LoadRenderedIcon(iconPath, isAlternate, isHighRes);
                }
            }

            return !isAlternate ? ImageProviderExtension.ResolveImageStream(Module.w<string>(589862564)) : ImageProviderExtension.ResolveImageStream(Module.ae<string>(1450474108));
        } catch (Exception) {
            return ImageProviderExtension.ResolveImageStream(Module.aa<string>(412238979));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Stream LoadRenderedIcon(string iconPath, bool isAlternate, bool isHighRes) {
        try {
            // RenderIcon runs on every call, so all four PNGs are regenerated before one is read.
            // A missing file makes ReadAllBytes throw, which is logged and answered with the
            // fallback.
            string renderPath = Path.Combine(Path.Combine(PlatformSupport.LocalAppDataFolder, Module.ae<string>(-1349498142)), Module.aa<string>(-414920719));
            string fileName = Path.GetFileNameWithoutExtension(iconPath);
            string lowResPath = Path.Combine(renderPath, fileName + Module.t<string>(-170027373));
            string highResPath = Path.Combine(renderPath, fileName + Module.v<string>(1455755024));
            string alternateLowResPath = Path.Combine(renderPath, fileName + Module.aa<string>(864849490));
            string alternateHighResPath = Path.Combine(renderPath, fileName + Module.w<string>(1849196397));
            RenderIcon(iconPath);
            byte[] bytes = null;
            if (isAlternate) {
                if (isHighRes) bytes = File.ReadAllBytes(alternateHighResPath); else bytes = File.ReadAllBytes(alternateLowResPath);
            } else if (isHighRes) bytes = File.ReadAllBytes(highResPath); else bytes = File.ReadAllBytes(lowResPath);
            return new MemoryStream(bytes);
        } catch (Exception ex) {
            Logger.error(Logger.GetLogPrefix(), Module.t<string>(1991121987), ex);
            return ImageProviderExtension.ResolveImageStream(Module.q<string>(1611126329));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenderAlternateIcon(string svgPath, string alternateSvgPath, string lowResPath, string highResPath) {
        string svg = System.IO.File.ReadAllText(svgPath);
        string firstMarker = Module.aa<string>(300954613);
        // LastIndexOf targets the last occurrence, and the text is inserted right after the
        // marker. The marker must be present for the insertion to land there.
        int firstIndex = svg.LastIndexOf(firstMarker);
        string alternateSvg = svg.Insert(firstIndex + firstMarker.Length, firstSvgInsertion);
        string secondMarker = Module.ac<string>(-85031957);
        // The second search runs on the already modified text, so its position accounts for the
        // first insertion.
        int secondIndex = alternateSvg.LastIndexOf(secondMarker);
        alternateSvg = alternateSvg.Insert(secondIndex + secondMarker.Length, secondSvgInsertion);
        // The modified SVG is written to disk and then reopened, so the reader parses the file
        // instead of the in-memory string.
        System.IO.File.WriteAllText(alternateSvgPath, alternateSvg);
        using (StreamReader reader = File.OpenText(alternateSvgPath)) {
            SvgReader svgReader = new SvgReader(reader, 160d, null, null);
            Graphic graphic = svgReader.Graphic;
            // The same Graphic is drawn twice, first onto a canvas created with scale 0.5 and then
            // with scale 1.0.
            IImageCanvas lowResCanvas = PlatformSupport.CreateImageCanvas(graphic.Size, 0.5, true);
            graphic.Draw(lowResCanvas);
            MemoryStream lowResStream = new MemoryStream();
            lowResCanvas.GetImage().SaveAsPng(lowResStream);
            byte[] lowResBytes = lowResStream.ToArray();
            File.WriteAllBytes(lowResPath, lowResBytes);
            IImageCanvas highResCanvas = PlatformSupport.CreateImageCanvas(graphic.Size, 1d, true);
            graphic.Draw(highResCanvas);
            MemoryStream highResStream = new MemoryStream();
            highResCanvas.GetImage().SaveAsPng(highResStream);
            byte[] highResBytes = highResStream.ToArray();
            File.WriteAllBytes(highResPath, highResBytes);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RenderIcon(string svgPath) {
        string renderPath = Path.Combine(Path.Combine(PlatformSupport.LocalAppDataFolder, Module.ad<string>(1472273480)), Module.v<string>(645805103));
        // CreateDirectory does nothing if the folder exists. It is needed before any rendered file
        // is written.
        Directory.CreateDirectory(renderPath);
        string fileName = Path.GetFileNameWithoutExtension(svgPath);
        string lowResPath = Path.Combine(renderPath, fileName + Module.t<string>(-170027373));
        string highResPath = Path.Combine(renderPath, fileName + Module.r<string>(624161655));
        string alternateSvgPath = Path.Combine(renderPath, fileName + Module.u<string>(-2042383728));
        string alternateLowResPath = Path.Combine(renderPath, fileName + Module.aa<string>(864849490));
        string alternateHighResPath = Path.Combine(renderPath, fileName + Module.ad<string>(-1511289448));
        // The alternate pair is rendered first, from a modified copy of the SVG stored beside the
        // outputs.
        RenderAlternateIcon(svgPath, alternateSvgPath, alternateLowResPath, alternateHighResPath);
        using (StreamReader reader = File.OpenText(svgPath)) {
            SvgReader svgReader = new SvgReader(reader, 160d, null, null);
            Graphic graphic = svgReader.Graphic;
            IImageCanvas lowResCanvas = PlatformSupport.CreateImageCanvas(graphic.Size, 0.5, true);
            graphic.Draw(lowResCanvas);
            MemoryStream lowResStream = new MemoryStream();
            lowResCanvas.GetImage().SaveAsPng(lowResStream);
            byte[] lowResBytes = lowResStream.ToArray();
            File.WriteAllBytes(lowResPath, lowResBytes);
            IImageCanvas highResCanvas = PlatformSupport.CreateImageCanvas(graphic.Size, 1d, true);
            graphic.Draw(highResCanvas);
            MemoryStream highResStream = new MemoryStream();
            highResCanvas.GetImage().SaveAsPng(highResStream);
            byte[] highResBytes = highResStream.ToArray();
            File.WriteAllBytes(highResPath, highResBytes);
        }
    }

    public async void RefreshIcons() {
        // Because the method is async void, exceptions cannot reach a caller. They are caught,
        // logged and followed by an hourly retry.
        try {
            string dataPath = Path.Combine(PlatformSupport.LocalAppDataFolder, Module.ae<string>(-1349498142));
            string iconsPath = Path.Combine(dataPath, Module.z<string>(-1596185132));
            string indexPath = Path.Combine(iconsPath, Module.q<string>(1216959070));
            // Ensures the icons folder exists before downloads write into it.
            Directory.CreateDirectory(iconsPath);
            IconSetResponse previousIndex = null;
            IconSetResponse currentIndex = null;
            // The raw text of the old index is kept so it can be written back if an icon download
            // fails partway.
            string previousJson = null;
            if (File.Exists(indexPath)) {
                string json = File.ReadAllText(indexPath);
                previousJson = json;
                previousIndex = WebHelpers.DeserializeJson<IconSetResponse>(json);
            }

            // If the index cannot be fetched, DownloadFileAsync restores the old file and a retry
            // is scheduled in an hour.
            if (!await DownloadFileAsync(Module.ae<string>(1853988688), indexPath)) {
                ScheduleRefresh(3600000);
                return;
            }

            currentIndex = WebHelpers.DeserializeJson<IconSetResponse>(File.ReadAllText(indexPath));
            foreach (var icon in currentIndex.icons) {
                string iconPath = Path.Combine(iconsPath, icon.icon);
                if (!IsInsideFolder(iconsPath, iconPath)) {
                    continue;
                }

                if (previousIndex != null) {
                    // Entries are paired by icon file name. A download is skipped only when the
                    // SVG exists and the flag is unchanged. For example, flag 3 in both indexes
                    // skips the entry, while flag 3 changing to 4, or an entry with no previous
                    // match, triggers a download and re-render.
                    var previousIcon = previousIndex.icons.Where(f => f.icon.Equals(icon.icon, StringComparison.InvariantCulture)).FirstOrDefault();
                    if (File.Exists(iconPath) && previousIcon != null) {
                        if (previousIcon.flag == icon.flag) {
                            continue;
                        }
                    }
                }

                // The first failed icon aborts the pass and restores the old index. Icons not yet
                // updated then still differ in flag and are fetched again on the next pass.
                if (!await DownloadFileAsync(icon.icon, iconPath)) {
                    if (previousJson != null) {
                        File.WriteAllText(indexPath, previousJson);
                    }

                    ScheduleRefresh(3600000);
                    return;
                }

                RenderIcon(iconPath);
            }

            // The daily schedule is reached only after every entry was skipped, rejected or
            // downloaded and rendered.
            ScheduleRefresh(86400000);
        } catch (Exception ex) {
            Logger.error(Logger.GetLogPrefix(), Module.ae<string>(643444948), ex);
            ScheduleRefresh(3600000);
        }
    }

    private async Task<bool> DownloadFileAsync(string iconFileName, string targetPath) {
        // The previous content is captured as text and written back as text. An absent or empty
        // file is not restored after a failed download.
        string previousContent = string.Empty;
        if (File.Exists(targetPath)) {
            previousContent = File.ReadAllText(targetPath);
        }

        try {
            WebClient client = new WebClient();
            // The URL is IconStoreUrl with the file name appended directly, with no separator
            // added.
            await client.DownloadFileTaskAsync(new Uri(AppConstants2.IconStoreUrl + iconFileName), targetPath);
            return true;
        } catch (Exception ex) {
            if (!string.IsNullOrEmpty(previousContent)) {
                File.WriteAllText(targetPath, previousContent);
            }

            Logger.error(Logger.GetLogPrefix(), Module.q<string>(-1948061098) + AppConstants2.IconStoreUrl + Module.ac<string>(-1558012386), ex);
            return false;
        }
    }

    private void ScheduleRefresh(int delay) {
        // Waits for the delay without holding a thread, then starts the next refresh. Callers
        // pass 3600000 ms (one hour) after a failure and 86400000 ms (one day) after a full pass.
        Task.Delay(delay).ContinueWith(t => RefreshIcons());
    }

    private static bool IsInsideFolder(string folder, string path) {
        // The root is normalised to exactly one trailing separator, so a sibling folder cannot
        // pass as a prefix. For example, with folder /data/icons and path /data/icons2/a.svg, the
        // root is "/data/icons/", which is not a prefix, so the method returns false.
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        // The comparison is ordinal, so it is case-sensitive even on file systems that are not.
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// These two text fields are inserted into the SVG by RenderAlternateIcon, after the first and
    /// second markers respectively.
    /// </summary>
    private string firstSvgInsertion = Module.ad<string>(-625855518);
    private string secondSvgInsertion = Module.ae<string>(-1057709681);
}
