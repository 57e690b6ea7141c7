/*
 * Supplies all interface text in the app's two languages and keeps bound views in step when the
 * language changes. The active language is never stored here: it is read each time from the
 * preferences object given to the constructor, and every lookup picks its table from that value.
 * SetLanguage writes the new value into the preferences first, then raises property-change
 * notifications and finally the LanguageChanged event, so listeners read back the new language.
 * Keyed labels come from two parallel key tables. Free text is matched against an
 * English-to-Indonesian phrase table and a reverse table built from it when the type initializes.
 */
namespace BeldeRia.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommunityToolkit.Mvvm.ComponentModel;
    using BeldeRia.Core.Abstractions;

    /// <summary>
    /// Provides centralized UI text resolution for the current application language.
    /// </summary>
    public sealed class LanguageService : ObservableObject, ILanguageService
    {
        /// <summary>
        /// This is where the language lives: CurrentLanguage reads it on every access and
        /// SetLanguage writes through it, so this class keeps no copy of its own that could drift.
        /// Notifications are raised only from SetLanguage. If a language is written to this object
        /// by any other path, Translate returns the new text but no PropertyChanged or
        /// LanguageChanged signal is sent.
        /// </summary>
        private readonly AppPreferencesService _preferences;

        /// <summary>
        /// Gets the active language service instance for the current application session.
        /// </summary>
        public static LanguageService Current { get; private set; } = null!;

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageService"/> class.
        /// </summary>
        /// <param name="preferences">The app preferences store.</param>
        public LanguageService(AppPreferencesService preferences)
        {
            // Assigned before the instance is published on the next line, so code that reaches the
            // service through Current never finds it without its preferences store. Every
            // property, the indexer and Translate depend on this reference, so a null argument
            // would surface as a NullReferenceException on the first read of CurrentLanguage
            // rather than here.
            this._preferences = preferences;
            // Publishes this instance for code that holds no injected reference. Each construction
            // overwrites the previous value, so if more than one instance is created the last one
            // wins; earlier instances keep working but are no longer reachable through Current.
            // Before the first construction the property holds null despite its non-nullable type,
            // because the null! initializer only silences the compiler warning.
            Current = this;
        }

        /// <summary>
        /// Occurs after the active language changes.
        /// </summary>
        public event Action<AppLanguage>? LanguageChanged;

        /// <summary>
        /// Gets the currently active language.
        /// </summary>
        public AppLanguage CurrentLanguage => this._preferences.Language;

        /// <summary>
        /// Gets the two-letter code for the current language.
        /// </summary>
        public string CurrentLanguageCode => this.CurrentLanguage == AppLanguage.Indonesian ? "ID" : "EN";

        /// <summary>
        /// Gets the toolbar toggle label for switching to the opposite language.
        /// </summary>
        public string ToggleLabel => this.CurrentLanguage == AppLanguage.Indonesian ? this.Translate("toolbar.language.en") : this.Translate("toolbar.language.id");

        /// <summary>
        /// Gets a translated value for the provided key using the current language indexer syntax.
        /// </summary>
        /// <param name="key">The translation key.</param>
        /// <returns>The translated text or a friendly fallback.</returns>
        public string this[string key] => this.Translate(key);

        /// <summary>
        /// Sets the current application language.
        /// </summary>
        /// <param name="language">The target language.</param>
        public void SetLanguage(AppLanguage language)
        {
            // The guard compares against the value currently held in the preferences store. Asking
            // for the language that is already active does nothing: for example,
            // SetLanguage(English) while English is active writes nothing and raises no
            // notifications. Views are therefore not redrawn, and LanguageChanged subscribers are
            // not called for a change that did not happen.
            if (this.CurrentLanguage == language)
            {
                // On this path nothing is written and no event fires, so repeated calls with the
                // same value have no side effects and can be made freely, for example from a bound
                // selection that echoes the current value back.
                return;
            }

            // This must run before any notification. CurrentLanguage, CurrentLanguageCode,
            // ToggleLabel and the indexer all read the language from the preferences store.
            // Handlers that re-read those properties in response to the notifications below see
            // the new value only because it has already been written here. If this line moved
            // after the notifications, bound views would refresh using the old language's text.
            this._preferences.SetLanguage(language);
            // Tells bindings about the raw language value; ObservableObject raises PropertyChanged
            // with this name. The properties announced on the following lines are computed getters
            // with no notification of their own, so each is raised explicitly.
            this.OnPropertyChanged(nameof(this.CurrentLanguage));
            // CurrentLanguageCode is computed from CurrentLanguage: "ID" for Indonesian and "EN"
            // for anything else. It needs its own change notification, because nothing raises one
            // automatically when the underlying language changes.
            this.OnPropertyChanged(nameof(this.CurrentLanguageCode));
            // ToggleLabel shows the code of the opposite language and is also computed, so it is
            // raised separately. Any new property derived from CurrentLanguage needs a matching
            // notification line in this sequence; otherwise bindings to it keep showing the old
            // text.
            this.OnPropertyChanged(nameof(this.ToggleLabel));
            // "Item[]" is the conventional property name that tells bindings an indexer has
            // changed. With it, every binding written against this[key] re-reads its value, and
            // all keyed labels refresh through one notification instead of one per key.
            this.OnPropertyChanged("Item[]");
            // Raised last, after all property notifications, with the new language as its
            // argument. The null-conditional call means having no subscribers is fine. Handlers
            // run synchronously on the calling thread. An exception thrown by one therefore
            // reaches the caller of SetLanguage or ToggleLanguage after the preference is already
            // stored and the property notifications are already sent.
            this.LanguageChanged?.Invoke(language);
        }

        /// <summary>
        /// Toggles between Indonesian and English.
        /// </summary>
        public void ToggleLanguage()
        {
            // There are only two outcomes: Indonesian becomes English, and any other current value
            // becomes Indonesian. Delegating to SetLanguage gives a toggle the same
            // write-then-notify sequence. The target always differs from the current value, so the
            // early-return guard in SetLanguage never stops a toggle.
            this.SetLanguage(this.CurrentLanguage == AppLanguage.Indonesian ? AppLanguage.English : AppLanguage.Indonesian);
        }

        /// <summary>
        /// Translates a localization key using the active language table.
        /// </summary>
        /// <param name="key">The translation key.</param>
        /// <returns>The translated string if available; otherwise the original key.</returns>
        public string Translate(string key)
        {
            // Picks the key table from the active language; any value other than Indonesian falls
            // to the English table. Both tables share the same key set, so one key yields parallel
            // text: for example, "nav.settings.title" gives "Settings" in English and "Pengaturan"
            // in Indonesian. The indexer and ToggleLabel both route through this method.
            IReadOnlyDictionary<string, string> table = this.CurrentLanguage == AppLanguage.Indonesian ? Indonesian : English;
            // A missing key is returned as-is rather than throwing, so "common.unknown" renders as
            // the literal text "common.unknown" and an absent entry shows up in the UI. There is
            // no fallback from Indonesian to English: a key present only in the English table
            // shows its raw key while Indonesian is active. Lookup uses the default string
            // comparer, which is ordinal and case-sensitive, so "Nav.home.title" does not match. A
            // null key throws from TryGetValue.
            return table.TryGetValue(key, out var value) ? value : key;
        }

        /// <summary>
        /// Translates a dynamic literal string if a direct mapping exists.
        /// </summary>
        /// <param name="text">The source text.</param>
        /// <returns>The translated text when a direct match exists; otherwise the original text.</returns>
        public string TranslateLiteral(string text)
        {
            // Whole-string translation works in one direction only, from English to Indonesian.
            // The phrase table's keys are English, so with English active there is nothing to look
            // up.
            if (this.CurrentLanguage != AppLanguage.Indonesian)
            {
                // The text is returned exactly as given, including null and any Indonesian text;
                // turning Indonesian back into English is done only by TranslateText.
                return text;
            }

            // Requires an exact, whole-string, case-sensitive match: "Retry" becomes "Coba Lagi",
            // but "Retry now" and "retry" come back unchanged. Placeholders are part of the keys,
            // so the unformatted "Page {0}" matches while a formatted "Page 3" does not; "Page 1"
            // matches only because it has its own entry. With Indonesian active, a null text
            // throws from TryGetValue, whereas TranslateText returns null unchanged.
            return IndonesianLiterals.TryGetValue(text, out var translated) ? translated : text;
        }

        /// <summary>
        /// Translates a text string by replacing known phrases and substrings while preserving the rest.
        /// </summary>
        /// <param name="text">The source text.</param>
        /// <returns>The translated text with known phrases replaced.</returns>
        public string TranslateText(string text)
        {
            // Null, empty and whitespace-only input is returned as received, so a null argument
            // comes back as null, not as an empty string. Every key contains non-whitespace
            // characters, so such text could never match a phrase anyway; this check also avoids
            // sorting the whole phrase table for it.
            if (string.IsNullOrWhiteSpace(text))
            {
                // The same reference that was passed in is handed back, so nothing is allocated on
                // this path.
                return text;
            }

            // The direction follows the active language. Indonesian uses the forward table to turn
            // English phrases into Indonesian. English uses the reverse table to turn Indonesian
            // phrases back into English, so text produced under one language can be rendered again
            // after a switch: for example, "Belum ada gambar" becomes "No images loaded" once
            // English is active.
            var dictionary = this.CurrentLanguage == AppLanguage.Indonesian ? IndonesianLiterals : EnglishLiterals;
            // Replacements accumulate in this variable, so each pass works on the output of all
            // earlier passes. A shorter key can therefore match inside text produced by a longer
            // replacement, not only inside the original input.
            var result = text;
            // Longest keys go first, so a phrase is replaced whole before its shorter fragments
            // are tried. For example, in "✓ Merge complete" the 16-character key "✓ Merge
            // complete" becomes "✓ Penggabungan selesai" before the 14-character "Merge complete"
            // or the 5-character "Merge" is tried. Going shortest first, "Merge" would yield "✓
            // Gabung complete" and the longer phrases would no longer match. OrderByDescending is
            // stable, so keys of equal length keep the dictionary's enumeration order. The sort
            // runs over the whole table on every call.
            foreach (var pair in dictionary.OrderByDescending(pair => pair.Key.Length))
            {
                // Ordinal comparison makes matching exact and case-sensitive, and a key matches
                // anywhere in the text, including inside longer words or sentences. string.Replace
                // throws when the search string is empty. Every key in both phrase tables must
                // therefore be non-empty, which for the reverse table means no Indonesian
                // translation may be empty either. A key not found in the text leaves the result
                // unchanged.
                result = result.Replace(pair.Key, pair.Value, StringComparison.Ordinal);
            }

            // The result can mix languages, because only listed phrases are replaced and
            // everything else, such as file names, numbers and paths, is kept character for
            // character. For example, with Indonesian active, "Saved to: report.pdf" matches the
            // 9-character "Saved to:" before the 8-character "Saved to" and becomes "Disimpan ke:
            // report.pdf".
            return result;
        }

        /// <summary>
        /// Maps English phrases to Indonesian for TranslateLiteral and TranslateText. Keys are
        /// whole sentences, labels or message prefixes such as "Reason:", matched literally, with
        /// placeholders like {0} as part of the text. Entries use indexer initializers, which
        /// assign rather than add, so a repeated key does not throw and the later entry wins. For
        /// example, the stored value for "Worker exited with code {0}..." is the second one,
        /// "Worker keluar dengan kode {0}...". Some entries map to themselves, such as "File" and
        /// "MODE", which leaves that text unchanged in either direction.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> IndonesianLiterals = new Dictionary<string, string>
        {
            ["Merge PDF"] = "Gabung PDF",
            ["Split PDF"] = "Pisah PDF",
            ["Image to PDF"] = "Gambar ke PDF",
            ["Searchable PDF"] = "PDF Searchable",
            ["Extract Images"] = "Ekstrak Gambar",
            ["Convert PDF"] = "Konversi PDF",
            ["Optimize PDF"] = "Optimalkan PDF",
            ["Watermark PDF"] = "Watermark PDF",
            ["Edit Metadata"] = "Ubah Metadata",
            ["Add Page Numbers"] = "Tambah Nomor Halaman",
            ["Reorder Pages"] = "Urutkan Halaman",
            ["Rotate PDF"] = "Putar PDF",
            ["Protect PDF"] = "Proteksi PDF",
            ["Activation"] = "Aktivasi",
            ["Quick Tools"] = "Alat Cepat",
            ["Private by design"] = "Privasi sebagai dasar",
            ["Work with PDFs. Faster. Offline."] = "Kerjakan PDF lebih cepat. Tetap offline.",
            ["All your PDF tools in one place - no uploads, no waiting."] = "Semua alat PDF dalam satu tempat - tanpa upload, tanpa menunggu.",
            ["All processing happens on your device"] = "Semua proses berjalan di perangkat Anda",
            ["Your files are never uploaded"] = "File Anda tidak pernah diunggah",
            ["Works without an internet connection"] = "Tetap bekerja tanpa koneksi internet",
            ["No PDFs loaded"] = "Belum ada PDF",
            ["No PDF loaded"] = "Belum ada PDF",
            ["No images loaded"] = "Belum ada gambar",
            ["Preview"] = "Pratinjau",
            ["Preview not available."] = "Pratinjau tidak tersedia.",
            ["Active File"] = "File Aktif",
            ["Active Image"] = "Gambar Aktif",
            ["Active Page"] = "Halaman Aktif",
            ["Selected File"] = "File Terpilih",
            ["Source PDF"] = "PDF Sumber",
            ["PDF FILE"] = "FILE PDF",
            ["WATERMARK TEXT"] = "TEKS WATERMARK",
            ["NUMBERING SETTINGS"] = "PENGATURAN NOMOR",
            ["EDITABLE FIELDS"] = "FIELD YANG BISA DIUBAH",
            ["CONVERT MODE"] = "MODE KONVERSI",
            ["OPTIMIZATION PROFILE"] = "PROFIL OPTIMASI",
            ["Document info"] = "Info dokumen",
            ["Watermark summary"] = "Ringkasan watermark",
            ["Extraction notes"] = "Catatan ekstraksi",
            ["Output behavior"] = "Perilaku output",
            ["Placement Summary"] = "Ringkasan posisi",
            ["Estimated output"] = "Perkiraan output",
            ["Owner"] = "Pemilik",
            ["Expires"] = "Berlaku hingga",
            ["Machine ID"] = "Machine ID",
            ["Product Key"] = "Product Key",
            ["Title"] = "Judul",
            ["Author"] = "Penulis",
            ["Subject"] = "Subjek",
            ["Keywords"] = "Kata kunci",
            ["Creator"] = "Pembuat",
            ["Producer"] = "Produser",
            ["Created"] = "Dibuat",
            ["Modified"] = "Diubah",
            ["Position"] = "Posisi",
            ["Alignment"] = "Perataan",
            ["Start Page"] = "Halaman Mulai",
            ["Start Number"] = "Nomor Mulai",
            ["PROFILE"] = "PROFIL",
            ["Files"] = "File",
            ["Pages"] = "Halaman",
            ["Size"] = "Ukuran",
            ["Order"] = "Urutan",
            ["Saved to:"] = "Disimpan ke:",
            ["Saved folder:"] = "Folder tersimpan:",
            ["Reason:"] = "Alasan:",
            ["Select PDF"] = "Pilih PDF",
            ["Select Files"] = "Pilih File",
            ["Select Images"] = "Pilih Gambar",
            ["Browse PDF"] = "Cari PDF",
            ["Browse PDFs"] = "Cari PDF",
            ["Browse Files"] = "Cari File",
            ["Add PDFs"] = "Tambah PDF",
            ["Reset Order"] = "Reset Urutan",
            ["Clear Queue"] = "Kosongkan Antrean",
            ["Open Folder"] = "Buka Folder",
            ["Open File"] = "Buka File",
            ["Retry"] = "Coba Lagi",
            ["Choose Location"] = "Pilih Lokasi",
            ["Choose Folder"] = "Pilih Folder",
            ["Create Again"] = "Buat Lagi",
            ["Merge Again"] = "Gabung Lagi",
            ["Split Again"] = "Pisah Lagi",
            ["Extract Again"] = "Ekstrak Lagi",
            ["Convert Again"] = "Konversi Lagi",
            ["Optimize Another"] = "Optimalkan Lagi",
            ["Watermark Again"] = "Watermark Lagi",
            ["Edit Again"] = "Ubah Lagi",
            ["Number Again"] = "Nomori Lagi",
            ["Rotate Again"] = "Putar Lagi",
            ["Save Again"] = "Simpan Lagi",
            ["Save Metadata"] = "Simpan Metadata",
            ["Strip Metadata"] = "Hapus Metadata",
            ["Activate Now"] = "Aktivasi Sekarang",
            ["Remove License"] = "Hapus Lisensi",
            ["Unlock Premium Tools"] = "Buka Fitur Premium",
            ["Download & Install Ghostscript"] = "Unduh & Instal Ghostscript",
            ["Downloading Installer..."] = "Mengunduh Installer...",
            ["Waiting for Installation..."] = "Menunggu Instalasi...",
            ["Refresh"] = "Muat Ulang",
            ["Split complete"] = "Pemisahan selesai",
            ["Merge complete"] = "Penggabungan selesai",
            ["No files selected."] = "Belum ada file dipilih.",
            ["No images selected."] = "Belum ada gambar dipilih.",
            ["No pages loaded."] = "Belum ada halaman dimuat.",
            ["Not selected"] = "Belum dipilih",
            ["Unknown"] = "Tidak diketahui",
            ["Lifetime"] = "Seumur hidup",
            ["Paste your product key here..."] = "Tempel product key Anda di sini...",
            ["CONFIDENTIAL"] = "RAHASIA",
            ["Version {0}"] = "Versi {0}",
            ["Generated with BeldeRia Free Version"] = "Dibuat dengan BeldeRia Versi Gratis",
            ["Input file not found."] = "File input tidak ditemukan.",
            ["No OCR input files were provided."] = "Tidak ada file input OCR yang diberikan.",
            ["Ghostscript optimization failed."] = "Optimasi Ghostscript gagal.",
            ["No valid searchable PDF candidate was produced."] = "Tidak ada kandidat PDF searchable yang valid yang berhasil dibuat.",
            ["RapidOCR is not available:"] = "RapidOCR tidak tersedia:",
            ["Syncfusion OCR failed and RapidOCR is unavailable:"] = "OCR Syncfusion gagal dan RapidOCR tidak tersedia:",
            ["Image.png"] = "Gambar.png",
            ["Filename.pdf"] = "NamaFile.pdf",
            ["Path"] = "Lokasi",
            ["0 pages"] = "0 halaman",
            ["Worker: missing required arguments (--mode, --output, and either --input or --input-manifest)"] = "Worker: argumen wajib tidak lengkap (--mode, --output, dan salah satu dari --input atau --input-manifest)",
            ["Worker: input file not found:"] = "Worker: file input tidak ditemukan:",
            ["Worker: input manifest not found:"] = "Worker: manifest input tidak ditemukan:",
            ["Worker: unknown mode"] = "Worker: mode tidak dikenal",
            ["pdfium failed to allocate a preview bitmap."] = "pdfium gagal mengalokasikan bitmap pratinjau.",
            ["pdfium failed to load PDF document. Error code: {0}"] = "pdfium gagal memuat dokumen PDF. Kode error: {0}",
            ["pdfium failed to load page {0}. Error code: {1}"] = "pdfium gagal memuat halaman {0}. Kode error: {1}",
            ["Merge Files"] = "Gabungkan File",
            ["Merge"] = "Gabung",
            ["File"] = "File",
            ["That PDF is already in the merge queue."] = "PDF itu sudah ada di antrean gabung.",
            ["1 file was already in the merge queue."] = "1 file sudah ada di antrean gabung.",
            ["files were already in the merge queue."] = "file sudah ada di antrean gabung.",
            ["Please add at least 2 PDF files to merge."] = "Tambahkan minimal 2 file PDF untuk digabung.",
            ["Merge failed"] = "Penggabungan gagal",
            ["Merging PDF files..."] = "Sedang menggabungkan file PDF...",
            ["Combining pages..."] = "Sedang menggabungkan halaman...",
            ["file(s) ready for merge."] = "file siap digabung.",
            ["Split failed"] = "Pemisahan gagal",
            ["Split cancelled"] = "Pemisahan dibatalkan",
            ["Please select a PDF file to split."] = "Pilih file PDF untuk dipisah.",
            ["The selected folder is no longer available."] = "Folder yang dipilih sudah tidak tersedia.",
            ["Split cancelled. Existing output files were left unchanged."] = "Pemisahan dibatalkan. File output yang sudah ada tidak diubah.",
            ["Splitting PDF..."] = "Sedang memisah PDF...",
            ["Exporting each page into a separate PDF file."] = "Sedang mengekspor setiap halaman menjadi file PDF terpisah.",
            ["Please enter your Product Key."] = "Masukkan Product Key Anda.",
            ["Activating online... please wait."] = "Sedang aktivasi online... mohon tunggu.",
            ["Connection error:"] = "Kesalahan koneksi:",
            ["License removed from this device. You can enter a new product key."] = "Lisensi dihapus dari perangkat ini. Anda bisa memasukkan product key baru.",
            ["License is active"] = "Lisensi aktif",
            ["Premium removes branding and unlocks the full document limits on this device."] = "Premium menghapus branding dan membuka batas dokumen penuh di perangkat ini.",
            ["License not activated"] = "Lisensi belum diaktifkan",
            ["This device is using the free trial with branding and document limits."] = "Perangkat ini menggunakan uji coba gratis dengan branding dan batas dokumen.",
            ["Free"] = "Gratis",
            ["Add scanned images in the order you want them processed into one searchable PDF."] = "Tambahkan gambar hasil scan sesuai urutan yang ingin diproses menjadi satu PDF searchable.",
            ["Add images in the order you want them to appear in the output PDF."] = "Tambahkan gambar sesuai urutan yang ingin tampil di PDF output.",
            ["Drag scanned image files here, or browse to start building the OCR queue."] = "Tarik file gambar hasil scan ke sini, atau cari file untuk mulai menyusun antrean OCR.",
            ["Drag image files here, or browse to start building the PDF queue."] = "Tarik file gambar ke sini, atau cari file untuk mulai menyusun antrean PDF.",
            ["OCR creates a searchable PDF and reduces file size when possible."] = "OCR membuat PDF searchable dan mengurangi ukuran file jika memungkinkan.",
            ["Standard mode creates a PDF from the image queue without OCR."] = "Mode standar membuat PDF dari antrean gambar tanpa OCR.",
            ["PDF created"] = "PDF berhasil dibuat",
            ["Create Searchable PDF"] = "Buat PDF Searchable",
            ["Create PDF"] = "Buat PDF",
            ["OCR & Create PDF from 1 File"] = "OCR & Buat PDF dari 1 File",
            ["Create PDF from 1 Image"] = "Buat PDF dari 1 Gambar",
            ["OCR & Create PDF from {0} Files"] = "OCR & Buat PDF dari {0} File",
            ["Create PDF from {0} Images"] = "Buat PDF dari {0} Gambar",
            ["1 image was already in the queue."] = "1 gambar sudah ada di antrean.",
            ["{0} images were already in the queue."] = "{0} gambar sudah ada di antrean.",
            ["Please select at least one image file."] = "Pilih minimal satu file gambar.",
            ["PDF inputs are not supported in Image to PDF. Use Searchable PDF for scanned PDF files."] = "Input PDF tidak didukung di Gambar ke PDF. Gunakan PDF Searchable untuk file PDF hasil scan.",
            ["Save PDF from Images"] = "Simpan PDF dari Gambar",
            ["Analyzing document"] = "Menganalisis dokumen",
            ["Inspecting the selected files before OCR starts."] = "Memeriksa file yang dipilih sebelum OCR dimulai.",
            ["Creating PDF..."] = "Membuat PDF...",
            ["Combining the queued images into a single PDF."] = "Menggabungkan gambar dalam antrean menjadi satu PDF.",
            ["Images to PDF complete"] = "Gambar ke PDF selesai",
            ["We couldn't create the searchable PDF:"] = "Kami tidak dapat membuat PDF searchable:",
            ["We couldn't create the PDF:"] = "Kami tidak dapat membuat PDF:",
            ["That image is already in the queue."] = "Gambar itu sudah ada di antrean.",
            ["{0} image(s) ready for PDF export."] = "{0} gambar siap untuk ekspor PDF.",
            ["Images to PDF failed"] = "Gambar ke PDF gagal",
            ["Completed in {0}"] = "Selesai dalam {0}",
            ["Stopped after {0}"] = "Berhenti setelah {0}",
            ["Elapsed {0}"] = "Berjalan {0}",
            ["Please select at least one image or PDF file."] = "Pilih minimal satu file gambar atau PDF.",
            ["Searchable PDF failed"] = "PDF Searchable gagal",
            ["Save Searchable PDF"] = "Simpan PDF Searchable",
            ["Searchable PDF complete"] = "PDF Searchable selesai",
            ["We couldn't create the searchable optimized PDF:"] = "Kami tidak dapat membuat PDF searchable teroptimasi:",
            ["{0} file(s) ready for OCR and optimization ({1} image(s), {2} PDF(s))."] = "{0} file siap untuk OCR dan optimasi ({1} gambar, {2} PDF).",
            ["Open file failed"] = "Gagal membuka file",
            ["Save failed"] = "Gagal menyimpan",
            ["Save cancelled"] = "Penyimpanan dibatalkan",
            ["Saving new page order..."] = "Menyimpan urutan halaman baru...",
            ["Writing the reordered PDF to the selected location."] = "Menulis PDF yang sudah diurutkan ke lokasi terpilih.",
            ["Reorder complete"] = "Pengurutan selesai",
            ["Please select a PDF file first."] = "Pilih file PDF terlebih dahulu.",
            ["No pages to reorder."] = "Tidak ada halaman untuk diurutkan.",
            ["{0} page(s) loaded. Current order matches the source PDF."] = "{0} halaman dimuat. Urutan saat ini sama dengan PDF sumber.",
            ["{0} page(s) loaded. {1} page slot(s) changed."] = "{0} halaman dimuat. {1} posisi halaman berubah.",
            ["Rotate failed"] = "Rotasi gagal",
            ["Please select a PDF file to rotate."] = "Pilih file PDF untuk diputar.",
            ["Rotate at least one page before saving."] = "Putar minimal satu halaman sebelum menyimpan.",
            ["{0} page(s) loaded. Click rotate on any page to queue it for rotation."] = "{0} halaman dimuat. Klik putar pada halaman mana saja untuk memasukkannya ke antrean rotasi.",
            ["{0} page(s) queued for rotation. {1} page(s) remain at 0°."] = "{0} halaman masuk antrean rotasi. {1} halaman tetap di 0°.",
            ["Rotating PDF..."] = "Memutar PDF...",
            ["Applying the queued page rotations to the output copy."] = "Menerapkan rotasi halaman yang sudah diantrikan ke salinan output.",
            ["Rotation complete"] = "Rotasi selesai",
            ["We couldn't rotate the PDF:"] = "Kami tidak dapat memutar PDF:",
            ["Convert failed"] = "Konversi gagal",
            ["Convert cancelled"] = "Konversi dibatalkan",
            ["Please select a PDF file to convert."] = "Pilih file PDF untuk dikonversi.",
            ["Please choose a folder to save converted output."] = "Pilih folder untuk menyimpan hasil konversi.",
            ["Save Word Document"] = "Simpan Dokumen Word",
            ["Converting to Word..."] = "Mengonversi ke Word...",
            ["Exporting the selected PDF to a .docx document."] = "Mengekspor PDF terpilih ke dokumen .docx.",
            ["Word export complete"] = "Ekspor Word selesai",
            ["Conversion failed:"] = "Konversi gagal:",
            ["Convert cancelled. Existing output files were left unchanged."] = "Konversi dibatalkan. File output yang sudah ada tidak diubah.",
            ["Converting to images..."] = "Mengonversi ke gambar...",
            ["Exporting every PDF page as a PNG."] = "Mengekspor setiap halaman PDF sebagai PNG.",
            ["Saved converted images to"] = "Gambar hasil konversi disimpan ke",
            ["Image export complete"] = "Ekspor gambar selesai",
            ["PDF to Word"] = "PDF ke Word",
            ["PDF to Images"] = "PDF ke Gambar",
            ["Export the PDF as a single .docx file."] = "Ekspor PDF sebagai satu file .docx.",
            ["Export every page as a PNG into one folder."] = "Ekspor setiap halaman sebagai PNG ke dalam satu folder.",
            ["Operation completed successfully."] = "Operasi berhasil diselesaikan.",
            ["Saved to"] = "Disimpan ke",
            ["Saved split files to"] = "File hasil pemisahan disimpan ke",
            ["Saved extracted images to"] = "Gambar hasil ekstraksi disimpan ke",
            ["Please select a PDF file to optimize."] = "Pilih file PDF untuk dioptimalkan.",
            ["Optimize failed"] = "Optimasi gagal",
            ["Optimizing PDF..."] = "Mengoptimalkan PDF...",
            ["Optimization complete"] = "Optimasi selesai",
            ["Optimization failed"] = "Optimasi gagal",
            ["Save Optimized PDF"] = "Simpan PDF Teroptimasi",
            ["Ghostscript required"] = "Ghostscript diperlukan",
            ["Install Ghostscript to unlock PDF optimization."] = "Instal Ghostscript untuk membuka fitur optimasi PDF.",
            ["Downloading Ghostscript..."] = "Mengunduh Ghostscript...",
            ["Downloading the official Ghostscript installer."] = "Mengunduh installer resmi Ghostscript.",
            ["Installer launched"] = "Installer dijalankan",
            ["Complete the installation, then click Refresh if Ghostscript is not detected automatically."] = "Selesaikan instalasi, lalu klik Muat Ulang jika Ghostscript belum terdeteksi otomatis.",
            ["Download failed"] = "Unduhan gagal",
            ["Ghostscript not detected"] = "Ghostscript tidak terdeteksi",
            ["Install Ghostscript, then this tool will unlock automatically once it is found."] = "Instal Ghostscript, lalu fitur ini akan terbuka otomatis saat terdeteksi.",
            ["Could not load PDF:"] = "Tidak dapat memuat PDF:",
            ["Ghostscript is not ready yet."] = "Ghostscript belum siap.",
            ["Quality First"] = "Utamakan Kualitas",
            ["Standard"] = "Standar",
            ["Balanced"] = "Seimbang",
            ["Maximum Compression"] = "Kompresi Maksimum",
            ["Profile:"] = "Profil:",
            ["Select a PDF first to see how this profile usually behaves."] = "Pilih PDF terlebih dahulu untuk melihat perilaku profil ini.",
            ["minimal rewriting and best visual fidelity"] = "penulisan ulang minimal dan fidelitas visual terbaik",
            ["light size reduction for print-friendly PDFs"] = "pengurangan ukuran ringan untuk PDF ramah cetak",
            ["balanced size reduction for screen sharing"] = "pengurangan ukuran seimbang untuk berbagi di layar",
            ["the smallest output with the highest chance of visible quality loss"] = "output paling kecil dengan kemungkinan terbesar terjadinya penurunan kualitas visual",
            ["balanced size reduction"] = "pengurangan ukuran seimbang",
            ["Input size: {0}. This profile targets {1}, but actual size can still increase depending on the original PDF structure."] = "Ukuran input: {0}. Profil ini menargetkan {1}, tetapi ukuran akhir tetap bisa membesar tergantung struktur PDF asli.",
            ["Quality-first profile for documents that are already compact or destined for print."] = "Profil yang mengutamakan kualitas untuk dokumen yang sudah ringkas atau ditujukan untuk cetak.",
            ["Moderate compression for print-friendly sharing with limited quality loss."] = "Kompresi moderat untuk berbagi ramah cetak dengan penurunan kualitas yang terbatas.",
            ["Balanced compression for everyday screen viewing and email sharing."] = "Kompresi seimbang untuk tampilan layar sehari-hari dan berbagi lewat email.",
            ["Maximum compression with the strongest quality tradeoff, limited on Free trial."] = "Kompresi maksimum dengan kompromi kualitas paling besar, dibatasi pada uji coba gratis.",
            ["Waiting for installation..."] = "Menunggu instalasi...",
            ["Finish the Ghostscript installer. This tool will detect it automatically."] = "Selesaikan installer Ghostscript. Fitur ini akan mendeteksinya secara otomatis.",
            ["Detecting Ghostscript..."] = "Mendeteksi Ghostscript...",
            ["Installation finished. Waiting for Ghostscript to become available on this machine."] = "Instalasi selesai. Menunggu Ghostscript tersedia di perangkat ini.",
            ["Ghostscript not detected yet"] = "Ghostscript belum terdeteksi",
            ["If the installation just finished, wait a moment or click Refresh to check again."] = "Jika instalasi baru selesai, tunggu sebentar atau klik Muat Ulang untuk memeriksa lagi.",
            ["Compressed output is {0} from {1}. Some PDFs grow after rewrite when the original file is already efficient."] = "Output terkompresi menjadi {0} dari {1}. Beberapa PDF bisa membesar setelah ditulis ulang jika file aslinya sudah efisien.",
            ["Please select a PDF file to watermark."] = "Pilih file PDF untuk diberi watermark.",
            ["Please provide watermark text."] = "Masukkan teks watermark.",
            ["Watermark failed"] = "Watermark gagal",
            ["Save Watermarked PDF"] = "Simpan PDF Berwatermark",
            ["Applying watermark..."] = "Menerapkan watermark...",
            ["Writing a new PDF copy with the watermark text applied."] = "Menulis salinan PDF baru dengan teks watermark yang diterapkan.",
            ["Watermark complete"] = "Watermark selesai",
            ["We couldn't watermark the PDF:"] = "Kami tidak dapat memberi watermark pada PDF:",
            ["Enter text to apply across every page."] = "Masukkan teks yang akan diterapkan ke semua halaman.",
            ["Text:"] = "Teks:",
            ["Please select a PDF file."] = "Pilih file PDF.",
            ["Metadata update failed"] = "Pembaruan metadata gagal",
            ["The PDF metadata is not loaded yet."] = "Metadata PDF belum dimuat.",
            ["Writing a new PDF copy with the updated metadata."] = "Menulis salinan PDF baru dengan metadata yang diperbarui.",
            ["Metadata saved"] = "Metadata tersimpan",
            ["Metadata stripped"] = "Metadata dihapus",
            ["We couldn't save the metadata:"] = "Kami tidak dapat menyimpan metadata:",
            ["We couldn't strip the metadata:"] = "Kami tidak dapat menghapus metadata:",
            ["Metadata save failed"] = "Penyimpanan metadata gagal",
            ["Metadata strip failed"] = "Penghapusan metadata gagal",
            ["Saving metadata..."] = "Menyimpan metadata...",
            ["Stripping metadata..."] = "Menghapus metadata...",
            ["Save Metadata-Stripped PDF"] = "Simpan PDF Tanpa Metadata",
            ["Page numbering failed"] = "Penomoran halaman gagal",
            ["Start page must be a number greater than or equal to 1."] = "Halaman mulai harus berupa angka minimal 1.",
            ["Start number must be a number greater than or equal to 1."] = "Nomor mulai harus berupa angka minimal 1.",
            ["Save Numbered PDF"] = "Simpan PDF Bernomor",
            ["Adding page numbers..."] = "Menambahkan nomor halaman...",
            ["Writing a new PDF copy with page numbers applied."] = "Menulis salinan PDF baru dengan nomor halaman yang diterapkan.",
            ["Page numbering complete"] = "Penomoran halaman selesai",
            ["We couldn't add page numbers:"] = "Kami tidak dapat menambahkan nomor halaman:",
            ["Top"] = "Atas",
            ["Bottom"] = "Bawah",
            ["Left"] = "Kiri",
            ["Center"] = "Tengah",
            ["Right"] = "Kanan",
            ["Security failed"] = "Keamanan gagal",
            ["Please enter a password."] = "Masukkan password.",
            ["Protect"] = "Lindungi",
            ["Unlock"] = "Buka Kunci",
            ["Protect the selected PDF with the password you provide."] = "Lindungi PDF terpilih dengan password yang Anda masukkan.",
            ["Unlock the selected PDF with the password you provide."] = "Buka kunci PDF terpilih dengan password yang Anda masukkan.",
            ["Protecting PDF..."] = "Melindungi PDF...",
            ["Unlocking PDF..."] = "Membuka kunci PDF...",
            ["Applying the selected security action to a new output copy."] = "Menerapkan aksi keamanan terpilih ke salinan output baru.",
            ["Protect complete"] = "Proteksi selesai",
            ["Unlock complete"] = "Buka kunci selesai",
            ["Security operation failed:"] = "Operasi keamanan gagal:",
            ["Protect failed"] = "Proteksi gagal",
            ["Unlock failed"] = "Buka kunci gagal",
            ["Save Protected PDF"] = "Simpan PDF Terproteksi",
            ["Save Unlocked PDF"] = "Simpan PDF Terbuka",
            ["Extract failed"] = "Ekstraksi gagal",
            ["Extract cancelled"] = "Ekstraksi dibatalkan",
            ["Extract cancelled. Existing output files were left unchanged."] = "Ekstraksi dibatalkan. File output yang sudah ada tidak diubah.",
            ["Extracting images..."] = "Mengekstrak gambar...",
            ["Reading the PDF and exporting embedded images into the selected folder."] = "Membaca PDF dan mengekspor gambar tertanam ke folder yang dipilih.",
            ["Extraction complete"] = "Ekstraksi selesai",
            ["We couldn't extract images:"] = "Kami tidak dapat mengekstrak gambar:",
            ["Please select a PDF file to remove pages from."] = "Pilih file PDF untuk dihapus halamannya.",
            ["Delete at least one page before saving."] = "Hapus minimal satu halaman sebelum menyimpan.",
            ["At least one page must remain in the PDF."] = "Minimal satu halaman harus tetap ada di PDF.",
            ["Remove failed"] = "Penghapusan gagal",
            ["Removing pages..."] = "Menghapus halaman...",
            ["Writing a new PDF with the selected pages removed."] = "Menulis PDF baru dengan halaman terpilih sudah dihapus.",
            ["Pages removed"] = "Halaman dihapus",
            ["We couldn't remove those pages:"] = "Kami tidak dapat menghapus halaman tersebut:",
            ["{0} page(s) loaded. Click delete on any page to mark it for removal."] = "{0} halaman dimuat. Klik hapus pada halaman mana saja untuk menandainya akan dihapus.",
            ["{0} page(s) kept. {1} page(s) marked for removal."] = "{0} halaman dipertahankan. {1} halaman ditandai untuk dihapus.",
            ["Page {0}"] = "Halaman {0}",
            ["Please choose a valid output location first."] = "Pilih lokasi output yang valid terlebih dahulu.",
            ["Reorder cancelled. Output file was left unchanged."] = "Pengurutan dibatalkan. File output tidak diubah.",
            ["We couldn't reorder the pages:"] = "Kami tidak dapat mengurutkan ulang halaman:",
            ["We couldn't load that PDF for reordering:"] = "Kami tidak dapat memuat PDF untuk diurutkan ulang:",
            ["We couldn't load that PDF for rotating:"] = "Kami tidak dapat memuat PDF untuk diputar:",
            ["Please select a PDF file to split."] = "Pilih file PDF untuk dipisah.",
            ["We couldn't load the PDF:"] = "Kami tidak dapat memuat PDF:",
            ["We couldn't split the PDF:"] = "Kami tidak dapat memisah PDF:",
            ["Could not read metadata:"] = "Tidak dapat membaca metadata:",
            ["Worker executable not found at:"] = "Executable worker tidak ditemukan di:",
            ["Worker exited with code {0}. The file may contain unsupported content or be too large."] = "Worker berhenti dengan kode {0}. File mungkin berisi konten yang tidak didukung atau terlalu besar.",
            ["Operation was cancelled."] = "Operasi dibatalkan.",
            ["Failed to start worker:"] = "Gagal memulai worker:",
            ["No input files were provided."] = "Tidak ada file input yang diberikan.",
            ["Activation Successful! Pro features unlocked."] = "Aktivasi berhasil! Fitur Pro terbuka.",
            ["Activation failed: Received invalid license format from server."] = "Aktivasi gagal: format lisensi dari server tidak valid.",
            ["Unknown error from server."] = "Kesalahan tidak diketahui dari server.",
            ["Server returned error:"] = "Server mengembalikan kesalahan:",
            ["Network error:"] = "Kesalahan jaringan:",
            ["Premium license active. Full output and limits unlocked."] = "Lisensi premium aktif. Output penuh dan semua batas terbuka.",
            ["Free trial supports up to {0} files per batch. Activate Premium for larger batches."] = "Uji coba gratis mendukung hingga {0} file per batch. Aktifkan Premium untuk batch yang lebih besar.",
            ["Free trial supports PDF files up to {0} MB. Activate Premium for larger files."] = "Uji coba gratis mendukung file PDF hingga {0} MB. Aktifkan Premium untuk file yang lebih besar.",
            ["Free trial supports up to {0} pages for this tool. Activate Premium to process the full document."] = "Uji coba gratis mendukung hingga {0} halaman untuk alat ini. Aktifkan Premium untuk memproses seluruh dokumen.",
            ["Free trial supports the most aggressive optimization on up to {0} pages. Activate Premium for full extreme optimization."] = "Uji coba gratis mendukung optimasi paling agresif hingga {0} halaman. Aktifkan Premium untuk optimasi ekstrem penuh.",
            ["Free trial exported the first {0} page(s). Activate Premium to convert the full document and remove all limits."] = "Uji coba gratis mengekspor {0} halaman pertama. Aktifkan Premium untuk mengonversi seluruh dokumen dan menghapus semua batas.",
            ["Free trial exported the first {0} page(s) as images. Activate Premium to export the full document."] = "Uji coba gratis mengekspor {0} halaman pertama sebagai gambar. Aktifkan Premium untuk mengekspor seluruh dokumen.",
            ["Free trial extracted the first {0} image(s). Activate Premium to extract all embedded assets."] = "Uji coba gratis mengekstrak {0} gambar pertama. Aktifkan Premium untuk mengekstrak semua aset tertanam.",
            ["Free trial output keeps BeldeRia branding. Activate Premium to remove branding and unlock all optimization limits."] = "Output uji coba gratis tetap menyertakan branding BeldeRia. Aktifkan Premium untuk menghapus branding dan membuka semua batas optimasi.",
            ["Free trial output includes BeldeRia branding. Activate Premium to remove branding and unlock all limits."] = "Output uji coba gratis menyertakan branding BeldeRia. Aktifkan Premium untuk menghapus branding dan membuka semua batas.",
            ["Free trial converts up to {0} page(s) per document."] = "Uji coba gratis mengonversi hingga {0} halaman per dokumen.",
            ["Free trial exports up to {0} page(s) as images."] = "Uji coba gratis mengekspor hingga {0} halaman sebagai gambar.",
            ["Free trial extracts up to {0} image(s) per run."] = "Uji coba gratis mengekstrak hingga {0} gambar per proses.",
            ["Free trial supports files up to {0} MB and brands the output. Extreme mode is limited to {1} page(s)."] = "Uji coba gratis mendukung file hingga {0} MB dan memberi branding pada output. Mode ekstrem dibatasi hingga {1} halaman.",
            ["Free trial supports up to {0} files per batch and brands the output."] = "Uji coba gratis mendukung hingga {0} file per batch dan memberi branding pada output.",
            ["Free trial supports documents up to {0} page(s) and brands the output."] = "Uji coba gratis mendukung dokumen hingga {0} halaman dan memberi branding pada output.",
            ["Free trial supports PDF files up to {0} MB and brands the output."] = "Uji coba gratis mendukung file PDF hingga {0} MB dan memberi branding pada output.",
            ["Apply a simple text watermark and save the result as a new PDF copy."] = "Terapkan watermark teks sederhana dan simpan hasilnya sebagai salinan PDF baru.",
            ["Use a short, legible text string that remains readable when applied across the page."] = "Gunakan teks yang singkat dan mudah dibaca saat diterapkan di seluruh halaman.",
            ["Apply Watermark"] = "Terapkan Watermark",
            ["Update or strip document metadata, then save the result as a new PDF copy."] = "Perbarui atau hapus metadata dokumen, lalu simpan hasilnya sebagai salinan PDF baru.",
            ["Change page order inside one PDF using queue controls, drag-and-drop, and preview before saving."] = "Ubah urutan halaman dalam satu PDF dengan kontrol antrean, drag-and-drop, dan pratinjau sebelum menyimpan.",
            ["Original page "] = "Halaman asli ",
            ["Save Reordered PDF"] = "Simpan PDF yang Sudah Diurutkan",
            ["Secure PDF"] = "Amankan PDF",
            ["Protect a PDF with a password or unlock a secured copy with a single save flow."] = "Lindungi PDF dengan password atau buka salinan yang terkunci dalam satu alur simpan.",
            ["SECURITY SETTINGS"] = "PENGATURAN KEAMANAN",
            ["MODE"] = "MODE",
            ["PASSWORD"] = "PASSWORD",
            ["Enter password"] = "Masukkan password",
            ["Security summary"] = "Ringkasan keamanan",
            ["Protect creates a password-protected copy. Unlock removes the password from a secured copy."] = "Lindungi membuat salinan berpassword. Buka Kunci menghapus password dari salinan yang terkunci.",
            ["Run Again"] = "Jalankan Lagi",
            ["Run Security Action"] = "Jalankan Aksi Keamanan",
            ["Combine multiple PDF files into one document."] = "Gabungkan beberapa file PDF menjadi satu dokumen.",
            ["Split one PDF into multiple files."] = "Pisahkan satu PDF menjadi beberapa file.",
            ["Reduce PDF file size while keeping quality."] = "Kurangi ukuran file PDF sambil menjaga kualitas.",
            ["Export PDF content to supported formats."] = "Ekspor konten PDF ke format yang didukung.",
            ["OCR scanned images or PDFs into searchable output."] = "OCR gambar atau PDF hasil scan menjadi output yang dapat dicari.",
            ["Add password protection and permissions."] = "Tambahkan perlindungan password dan izin.",
            ["Stamp text or image marks across pages."] = "Tambahkan tanda teks atau gambar di seluruh halaman.",
            ["Optimize PDFs offline with adjustable output profiles."] = "Optimalkan PDF secara offline dengan profil output yang dapat diatur.",
            ["Ghostscript is not installed."] = "Ghostscript belum terinstal.",
            ["Ghostscript is not installed. Download and install it from the official source first."] = "Ghostscript belum terinstal. Unduh dan instal terlebih dahulu dari sumber resminya.",
            ["Ghostscript is a separate application with its own license; this app only uses the installed binary."] = "Ghostscript adalah aplikasi terpisah dengan lisensinya sendiri; aplikasi ini hanya menggunakan binary yang sudah terinstal.",
            ["Complete the installer. This page will unlock automatically once Ghostscript is detected."] = "Selesaikan installer. Halaman ini akan terbuka otomatis setelah Ghostscript terdeteksi.",
            ["Ghostscript is ready."] = "Ghostscript siap.",
            ["Drag to the right for a more aggressive profile. The slider chooses a preset, not an exact percentage reduction."] = "Geser ke kanan untuk profil yang lebih agresif. Slider memilih preset, bukan persentase pengurangan yang pasti.",
            ["Extract Images"] = "Ekstrak Gambar",
            ["Pull embedded image assets from a PDF into a folder using a simple linear workflow."] = "Ambil aset gambar tertanam dari PDF ke folder dengan alur kerja sederhana.",
            ["Choose the destination folder when extraction starts. Existing extracted image files in that folder are checked before anything is written."] = "Pilih folder tujuan saat ekstraksi dimulai. File gambar hasil ekstraksi yang sudah ada di folder itu akan diperiksa sebelum apa pun ditulis.",
            ["Add Page Numbers"] = "Tambah Nomor Halaman",
            ["Choose the numbering placement and starting range, then save a numbered copy."] = "Pilih posisi penomoran dan rentang awal, lalu simpan salinan bernomor.",
            ["Page numbers are applied only from the chosen start page onward."] = "Nomor halaman diterapkan mulai dari halaman awal yang dipilih.",
            ["Activation"] = "Aktivasi",
            ["Activate Premium with your product key, complete a one-time online check, and manage the license tied to this machine."] = "Aktifkan Premium dengan product key Anda, selesaikan pengecekan online satu kali, dan kelola lisensi yang terikat ke mesin ini.",
            ["Remove output branding, unlock higher limits, and enable commercial use with a lifetime license."] = "Hapus branding pada output, buka batas yang lebih tinggi, dan aktifkan penggunaan komersial dengan lisensi seumur hidup.",
            ["Convert PDF"] = "Konversi PDF",
            ["Choose an export mode, then save the converted result with the matching output flow."] = "Pilih mode ekspor, lalu simpan hasil konversi dengan alur output yang sesuai.",
            ["Word export uses a Save As dialog. Image export writes one PNG per page into a folder."] = "Ekspor Word menggunakan dialog Save As. Ekspor gambar menulis satu PNG per halaman ke dalam folder.",
            ["Image to PDF"] = "Gambar ke PDF",
            ["Combine images into a standard PDF document."] = "Gabungkan gambar menjadi dokumen PDF standar.",
            ["Drag images in from the desktop or reorder the queue here before export."] = "Tarik gambar dari desktop atau ubah urutan antrean di sini sebelum ekspor.",
            ["You can add more images and reorder them after import."] = "Anda dapat menambahkan lebih banyak gambar dan mengubah urutannya setelah impor.",
            ["Searchable PDF"] = "PDF Searchable",
            ["Create a searchable PDF from scanned images or scanned PDF files, with automatic optimization."] = "Buat PDF yang dapat dicari dari gambar atau PDF hasil scan, dengan optimasi otomatis.",
            ["Drop scanned images or PDFs in from the desktop, or reorder the queue before OCR runs."] = "Tarik gambar atau PDF hasil scan dari desktop, atau ubah urutan antrean sebelum OCR berjalan.",
            ["OCR"] = "OCR",
            ["No files loaded"] = "Belum ada file dimuat",
            ["Drag scanned image or PDF files here, or browse to start building the searchable PDF queue."] = "Tarik file gambar atau PDF hasil scan ke sini, atau cari file untuk mulai menyusun antrean PDF searchable.",
            ["You can add more images and adjust order after import."] = "Anda dapat menambahkan lebih banyak gambar dan menyesuaikan urutannya setelah impor.",
            ["Preview is shown for image files before OCR runs."] = "Pratinjau ditampilkan untuk file gambar sebelum OCR berjalan.",
            ["Creates a searchable PDF and reduces file size when possible."] = "Membuat PDF yang dapat dicari dan mengurangi ukuran file bila memungkinkan.",
            ["Remove Pages"] = "Hapus Halaman",
            ["Delete selected pages from a PDF, review the result, and save a cleaned document."] = "Hapus halaman terpilih dari PDF, tinjau hasilnya, dan simpan dokumen yang sudah dibersihkan.",
            ["Restore All"] = "Pulihkan Semua",
            ["Remove pages directly from the queue. The right side will reflect the active page and removal count."] = "Hapus halaman langsung dari antrean. Bagian kanan akan menampilkan halaman aktif dan jumlah yang dihapus.",
            ["Browse a source PDF to start marking pages for removal."] = "Cari PDF sumber untuk mulai menandai halaman yang akan dihapus.",
            ["The queue and preview will appear once the document is loaded."] = "Antrean dan pratinjau akan muncul setelah dokumen dimuat.",
            ["Preview the selected page before saving the removed-page output."] = "Pratinjau halaman terpilih sebelum menyimpan output penghapusan halaman.",
            ["Mark pages for removal from the queue, then save the cleaned PDF."] = "Tandai halaman untuk dihapus dari antrean, lalu simpan PDF yang sudah dibersihkan.",
            ["Remove Again"] = "Hapus Lagi",
            ["Reorder Pages"] = "Urutkan Halaman",
            ["Select a PDF, then drag pages or use arrow controls for precise moves."] = "Pilih PDF, lalu tarik halaman atau gunakan tombol panah untuk perpindahan yang presisi.",
            ["Drag pages to reorder them. Use the arrow controls when you need precise single-step moves."] = "Tarik halaman untuk mengubah urutannya. Gunakan tombol panah saat Anda butuh perpindahan satu langkah yang presisi.",
            ["Browse a source PDF to load its pages and start arranging the new order."] = "Cari PDF sumber untuk memuat halamannya dan mulai menyusun urutan baru.",
            ["The queue and preview will appear once a file is loaded."] = "Antrean dan pratinjau akan muncul setelah file dimuat.",
            ["Select a page from the queue to inspect its current position."] = "Pilih halaman dari antrean untuk memeriksa posisinya saat ini.",
            ["Preview the selected page before saving the new order."] = "Pratinjau halaman terpilih sebelum menyimpan urutan baru.",
            ["Use the page queue controls to fine-tune order, then save the updated PDF."] = "Gunakan kontrol antrean halaman untuk menyempurnakan urutan, lalu simpan PDF yang diperbarui.",
            ["Rotate Pages"] = "Putar Halaman",
            ["Rotate pages inside a PDF, inspect the result visually, and save the updated document."] = "Putar halaman di dalam PDF, periksa hasilnya secara visual, dan simpan dokumen yang diperbarui.",
            ["Choose the source PDF, then rotate pages one by one from the queue."] = "Pilih PDF sumber, lalu putar halaman satu per satu dari antrean.",
            ["Reset Rotation"] = "Reset Rotasi",
            ["Click rotate on any page to cycle 0°, 90°, 180°, and 270°. The preview follows the selected page."] = "Klik putar pada halaman mana saja untuk berputar melalui 0°, 90°, 180°, dan 270°. Pratinjau mengikuti halaman yang dipilih.",
            ["Rotate"] = "Putar",
            ["Browse a source PDF to start queueing per-page rotations."] = "Cari PDF sumber untuk mulai mengantrikan rotasi per halaman.",
            ["Preview the selected page before saving the rotated output."] = "Pratinjau halaman terpilih sebelum menyimpan output yang diputar.",
            ["Queue the page rotations you need, then save the updated PDF."] = "Antrekan rotasi halaman yang diperlukan, lalu simpan PDF yang diperbarui.",
            ["Rotate PDF"] = "Putar PDF",
            ["Split PDF"] = "Pisah PDF",
            ["Export every page from one PDF into its own file, using an OS folder picker at execution time."] = "Ekspor setiap halaman dari satu PDF ke file terpisah dengan pemilih folder OS saat eksekusi.",
            ["Choose one PDF file to inspect before splitting it into separate page files."] = "Pilih satu file PDF untuk diperiksa sebelum dipisah menjadi file per halaman.",
            ["Each page will be exported as its own PDF file. The app asks for a destination folder only when you click 'Split PDF'."] = "Setiap halaman akan diekspor sebagai file PDF terpisah. Aplikasi hanya meminta folder tujuan saat Anda klik 'Pisah PDF'.",
            ["One PDF file will be created for each page in the selected document."] = "Satu file PDF akan dibuat untuk setiap halaman dalam dokumen yang dipilih.",
            ["Browse to choose a source PDF to preview it before splitting."] = "Cari untuk memilih PDF sumber agar bisa dipratinjau sebelum dipisah.",
            ["Verify the first page before splitting."] = "Periksa halaman pertama sebelum memisah.",
            ["Trial limit reached"] = "Batas uji coba tercapai",
            ["The selected save location is no longer available."] = "Lokasi simpan yang dipilih sudah tidak tersedia.",
            ["We couldn't load that PDF:"] = "Kami tidak dapat memuat PDF itu:",
            ["Couldn't load that file:"] = "Kami tidak dapat memuat file itu:",
            ["Select a file from the merge queue."] = "Pilih file dari antrean gabung.",
            ["The selected file details will appear here."] = "Detail file terpilih akan muncul di sini.",
            ["Select an image from the queue."] = "Pilih gambar dari antrean.",
            ["The selected image details will appear here."] = "Detail gambar terpilih akan muncul di sini.",
            ["Select a page from the queue."] = "Pilih halaman dari antrean.",
            ["The selected page details will appear here."] = "Detail halaman terpilih akan muncul di sini.",
            ["{0} single-page PDF file(s) will be generated in the folder you choose."] = "{0} file PDF satu halaman akan dibuat di folder yang Anda pilih.",
            ["English"] = "Inggris",
            ["Indonesian"] = "Indonesia",
            ["1. Build Scan Queue"] = "1. Susun Antrean Scan",
            ["Add scanned images or scanned PDFs in the order you want them processed into one searchable optimized PDF."] = "Tambahkan gambar scan atau PDF hasil scan sesuai urutan yang ingin diproses menjadi satu PDF searchable yang teroptimasi.",
            ["Select a queued file to inspect it before OCR runs."] = "Pilih file dalam antrean untuk diperiksa sebelum OCR berjalan.",
            ["Searchable PDF created"] = "PDF searchable berhasil dibuat",
            ["✓ Searchable PDF created"] = "✓ PDF searchable berhasil dibuat",
            ["1. Build Image to PDF Queue"] = "1. Susun Antrean Gambar ke PDF",
            ["Select an image from the queue to inspect it before export."] = "Pilih gambar dari antrean untuk diperiksa sebelum ekspor.",
            ["Preview the selected image before building the PDF."] = "Pratinjau gambar terpilih sebelum membuat PDF.",
            ["Drag to reorder. Use the arrow controls for precise moves."] = "Tarik untuk mengubah urutan. Gunakan tombol panah untuk perpindahan yang presisi.",
            ["Drag PDF files here, or browse to start building the merge queue."] = "Tarik file PDF ke sini, atau cari file untuk mulai menyusun antrean gabung.",
            ["You can reorder and add more files after import."] = "Anda bisa mengubah urutan dan menambah file lagi setelah impor.",
            ["Select a file from the queue to inspect it before merging."] = "Pilih file dari antrean untuk diperiksa sebelum digabung.",
            ["Select a file to preview its first page."] = "Pilih file untuk melihat pratinjau halaman pertamanya.",
            ["✓ Merge complete"] = "✓ Penggabungan selesai",
            ["✓ Metadata action complete"] = "✓ Aksi metadata selesai",
            ["✓ Optimization Complete"] = "✓ Optimasi selesai",
            ["✓ Page numbering complete"] = "✓ Penomoran halaman selesai",
            ["1. Select PDF and Mark Pages"] = "1. Pilih PDF dan Tandai Halaman",
            ["Choose the source PDF, then delete pages one by one from the queue."] = "Pilih PDF sumber, lalu hapus halaman satu per satu dari antrean.",
            ["Select a page from the queue to inspect it before saving."] = "Pilih halaman dari antrean untuk diperiksa sebelum disimpan.",
            ["✓ Pages removed"] = "✓ Halaman dihapus",
            ["1. Reorder Page Queue"] = "1. Urutkan Antrean Halaman",
            ["✓ Reorder complete"] = "✓ Pengurutan selesai",
            ["Original page 1 • Current position 1"] = "Halaman asli 1 • Posisi saat ini 1",
            ["Page 1"] = "Halaman 1",
            ["1. Select PDF and Rotate Pages"] = "1. Pilih PDF dan Putar Halaman",
            ["Rotate Clockwise"] = "Putar searah jarum jam",
            ["✓ Rotation complete"] = "✓ Rotasi selesai",
            ["✓ Security action complete"] = "✓ Aksi keamanan selesai",
            ["✓ Split complete"] = "✓ Pemisahan selesai",
            ["✓ Watermark complete"] = "✓ Watermark selesai",
            ["✓ Extraction complete"] = "✓ Ekstraksi selesai",
            ["✓ Convert complete"] = "✓ Konversi selesai",
            ["Worker executable not found at:"] = "Executable worker tidak ditemukan di:",
            ["Worker exited with code {0}. The file may contain unsupported content or be too large."] = "Worker keluar dengan kode {0}. File mungkin berisi konten yang tidak didukung atau terlalu besar.",
            ["Operation was cancelled."] = "Operasi dibatalkan.",
            ["Failed to start worker:"] = "Gagal menjalankan worker:",
            ["No input files were provided."] = "Tidak ada file input yang diberikan.",
            ["Preparing file for OCR."] = "Menyiapkan file untuk OCR.",
            ["Merging processed files."] = "Menggabungkan file yang sudah diproses.",
            ["Optimizing the combined searchable PDF."] = "Mengoptimalkan PDF searchable gabungan.",
            ["Choosing the best combined PDF result."] = "Memilih hasil PDF gabungan terbaik.",
            ["Inspecting the selected file."] = "Memeriksa file yang dipilih.",
            ["Searchable text already exists. Reusing the current document."] = "Teks searchable sudah ada. Menggunakan ulang dokumen saat ini.",
            ["Applying compression and resource cleanup."] = "Menerapkan kompresi dan pembersihan resource.",
            ["Choosing the smallest valid searchable PDF."] = "Memilih PDF searchable valid yang paling kecil.",
            ["Inspecting document pages."] = "Memeriksa halaman dokumen.",
            ["Preparing pages for OCR."] = "Menyiapkan halaman untuk OCR.",
            ["Extracting document pages."] = "Mengekstrak halaman dokumen.",
            ["Creating a searchable text layer."] = "Membuat layer teks searchable.",
            ["Merging OCR pages."] = "Menggabungkan halaman OCR.",
            ["No OCR input files were provided."] = "Tidak ada file input OCR yang diberikan.",
            ["Failed to start Ghostscript."] = "Gagal menjalankan Ghostscript.",
            ["Ghostscript optimization failed."] = "Optimasi Ghostscript gagal.",
            ["No valid searchable PDF candidate was produced."] = "Tidak ada kandidat PDF searchable valid yang dihasilkan.",
            ["Input file not found."] = "File input tidak ditemukan.",
            ["Saving result"] = "Menyimpan hasil",
            ["Optimizing PDF"] = "Mengoptimalkan PDF",
            ["Cleaning pages"] = "Membersihkan halaman",
            ["Running OCR"] = "Menjalankan OCR",
            ["File {0} of {1} • {2}"] = "File {0} dari {1} • {2}",
            ["The selected output path is a directory, not a PDF file:"] = "Path output yang dipilih adalah direktori, bukan file PDF:",
            ["The PDF could not be opened or does not contain pages."] = "PDF tidak dapat dibuka atau tidak memiliki halaman.",
            ["Worker: missing required arguments (--mode, --output, and either --input or --input-manifest)"] = "Worker: argumen wajib tidak lengkap (--mode, --output, dan salah satu dari --input atau --input-manifest)",
            ["Failed to start Ghostscript process."] = "Gagal menjalankan proses Ghostscript.",
            ["Ghostscript failed with error:"] = "Ghostscript gagal dengan error:",
            ["Rotation must be multiple of 90"] = "Rotasi harus kelipatan 90",
            ["The password you entered is incorrect. Please try again."] = "Password yang Anda masukkan salah. Silakan coba lagi.",
            ["No valid image files were provided for OCR."] = "Tidak ada file gambar valid yang diberikan untuk OCR.",
            ["OCR failed while processing the image queue:"] = "OCR gagal saat memproses antrean gambar:",
            ["Page index is outside the PDF page range."] = "Indeks halaman berada di luar rentang halaman PDF.",
            ["Cannot remove all pages from the PDF. At least one page must remain."] = "Tidak bisa menghapus semua halaman dari PDF. Minimal satu halaman harus tetap ada.",
            ["Page count: {0}"] = "Jumlah halaman: {0}",
            ["Loading preview..."] = "Memuat pratinjau...",
            ["Select a page to preview it here."] = "Pilih halaman untuk melihat pratinjaunya di sini.",
            ["Original page {0}"] = "Halaman asli {0}",
            ["Original page {0} • Current position {1}"] = "Halaman asli {0} • Posisi saat ini {1}",
            ["Watermark PDF"] = "Watermark PDF",
        };

        /// <summary>
        /// Builds the reverse table once, during type initialization, by inverting
        /// IndonesianLiterals. Several English phrases can share one Indonesian value: "No PDFs
        /// loaded" and "No PDF loaded" both map to "Belum ada PDF". Values are therefore grouped,
        /// and the first key in each group's enumeration order becomes the English result, so only
        /// one of those phrases can ever come back, except that a key equal to its value wins: "File"
        /// maps back to "File", not to "Files". Static fields initialize in textual order, so
        /// this declaration must stay below IndonesianLiterals; placed above it, the source would
        /// still be null and type initialization would fail.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> EnglishLiterals = new Dictionary<string, string>(
            IndonesianLiterals
                .GroupBy(pair => pair.Value, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Any(pair => pair.Key == group.Key) ? group.Key : group.First().Key, StringComparer.Ordinal),
            StringComparer.Ordinal);

        /// <summary>
        /// Holds the key-based labels for the English interface, read by Translate, the indexer and
        /// ToggleLabel. Keys are dotted identifiers grouped by area (app, license, toolbar, nav,
        /// category, page, settings, merge, common) rather than display text, so they take no part
        /// in TranslateText's phrase replacement. Every key here also needs an entry in the
        /// Indonesian table, because Translate falls back to the raw key, not to English. The
        /// toolbar.language entries hold the same codes in both tables, so the toggle label stays
        /// "EN" or "ID" whichever language is active.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> English = new Dictionary<string, string>
        {
            ["app.subtitle"] = "Offline PDF workspace",
            ["license.free"] = "Free Plan",
            ["license.freeDetail"] = "Trial with branding",
            ["license.premium"] = "Premium",
            ["license.premiumDetail"] = "Premium unlocked",
            ["toolbar.theme.dark"] = "Dark",
            ["toolbar.theme.light"] = "Light",
            ["toolbar.language.en"] = "EN",
            ["toolbar.language.id"] = "ID",
            ["nav.home.title"] = "Home",
            ["nav.home.subtitle"] = "Overview and quick access",
            ["nav.merge.title"] = "Merge PDF",
            ["nav.merge.subtitle"] = "Combine multiple PDFs",
            ["nav.split.title"] = "Split PDF",
            ["nav.split.subtitle"] = "Break a PDF into separate files",
            ["nav.reorder.title"] = "Reorder Pages",
            ["nav.reorder.subtitle"] = "Arrange pages in a new sequence",
            ["nav.remove.title"] = "Remove Pages",
            ["nav.remove.subtitle"] = "Delete selected pages by pattern",
            ["nav.rotate.title"] = "Rotate Pages",
            ["nav.rotate.subtitle"] = "Rotate all pages",
            ["nav.optimize.title"] = "Optimize PDF",
            ["nav.optimize.subtitle"] = "Reduce file size and clean output",
            ["nav.convert.title"] = "Convert PDF",
            ["nav.convert.subtitle"] = "Conversion entry point for document flows",
            ["nav.images.title"] = "Image to PDF",
            ["nav.images.subtitle"] = "Create standard PDFs from images",
            ["nav.ocr.title"] = "Searchable PDF",
            ["nav.ocr.subtitle"] = "OCR scanned images and PDF files",
            ["nav.extract.title"] = "Extract Images",
            ["nav.extract.subtitle"] = "Pull embedded images from a PDF",
            ["nav.pageNumber.title"] = "Page Number",
            ["nav.pageNumber.subtitle"] = "Add numbering across the document",
            ["nav.watermark.title"] = "Watermark",
            ["nav.watermark.subtitle"] = "Stamp text or image overlays",
            ["nav.security.title"] = "Protect PDF",
            ["nav.security.subtitle"] = "Protect PDFs with passwords and rules",
            ["nav.metadata.title"] = "Metadata",
            ["nav.metadata.subtitle"] = "Inspect and rewrite document info",
            ["nav.activation.title"] = "Activation",
            ["nav.activation.subtitle"] = "One-time online activation for full output and higher limits",
            ["nav.settings.title"] = "Settings",
            ["nav.settings.subtitle"] = "Appearance and license details",
            ["category.organize"] = "ORGANIZE",
            ["category.editOptimize"] = "EDIT & OPTIMIZE",
            ["category.security"] = "SECURITY",
            ["page.home.title"] = "BeldeRia",
            ["page.home.subtitle"] = "Offline PDF workspace",
            ["page.merge.title"] = "Merge PDFs",
            ["page.merge.subtitle"] = "Assemble multiple files with a clean queue and output flow.",
            ["page.split.title"] = "Split PDF",
            ["page.split.subtitle"] = "Create a separate file for each page.",
            ["page.reorder.title"] = "Reorder Pages",
            ["page.reorder.subtitle"] = "Preview the current order and save a new arrangement.",
            ["page.remove.title"] = "Remove Pages",
            ["page.remove.subtitle"] = "Drop selected pages with a page pattern.",
            ["page.rotate.title"] = "Rotate PDF",
            ["page.rotate.subtitle"] = "Rotate all pages to a single angle.",
            ["page.optimize.title"] = "Optimize PDF",
            ["page.optimize.subtitle"] = "Reduce output size without losing control of the workflow.",
            ["page.convert.title"] = "Convert",
            ["page.convert.subtitle"] = "Baseline conversion workspace for future document transforms.",
            ["page.images.title"] = "Image to PDF",
            ["page.images.subtitle"] = "Batch images into a standard PDF document.",
            ["page.ocr.title"] = "Searchable PDF",
            ["page.ocr.subtitle"] = "Create searchable PDFs from scanned images or PDF files.",
            ["page.extract.title"] = "Extract Images",
            ["page.extract.subtitle"] = "Pull embedded assets from an existing PDF.",
            ["page.pageNumber.title"] = "Page Number",
            ["page.pageNumber.subtitle"] = "Add consistent numbering for print-ready or review-ready files.",
            ["page.watermark.title"] = "Watermark",
            ["page.watermark.subtitle"] = "Apply text or image stamps with placement and visibility rules.",
            ["page.security.title"] = "Security",
            ["page.security.subtitle"] = "Protect documents with passwords and permission settings.",
            ["page.metadata.title"] = "Metadata",
            ["page.metadata.subtitle"] = "Inspect and edit document properties.",
            ["page.activation.title"] = "Activation",
            ["page.activation.subtitle"] = "Complete a one-time online activation to remove branding and unlock higher limits on this device.",
            ["page.settings.title"] = "Settings",
            ["page.settings.subtitle"] = "Theme, licensing, and app information.",
            ["settings.title"] = "Settings",
            ["settings.subtitle"] = "Adjust appearance, language, application, and license information.",
            ["settings.appearance"] = "Appearance",
            ["settings.appearance.description"] = "Change the application theme from the top-right toolbar.",
            ["settings.currentTheme"] = "Current theme",
            ["settings.language"] = "Language",
            ["settings.language.description"] = "Change the interface language from the top-right toolbar.",
            ["settings.currentLanguage"] = "Current language",
            ["settings.about"] = "About BeldeRia",
            ["settings.licenseDetails"] = "License Details",
            ["settings.manageLicense"] = "Manage License",
            ["settings.license.removed"] = "License removed from this device.",
            ["settings.license.deactivated"] = "License deactivated successfully.",
            ["settings.license.removedTitle"] = "License Removed",
            ["settings.license.freeSummary"] = "Free trial is active. Output may include BeldeRia branding and feature limits.",
            ["settings.license.premiumSummary"] = "Premium is active. Branding is removed and full document limits are unlocked.",
            ["merge.heroTitle"] = "Merge PDF",
            ["merge.heroSubtitle"] = "Combine multiple PDF files into one document, with full control over queue order and preview.",
            ["merge.section.queue.header"] = "1. Build Merge Queue",
            ["merge.section.queue.description"] = "Add the PDFs you want, then arrange them in final order.",
            ["common.files"] = "Files",
            ["common.pages"] = "Pages",
            ["common.size"] = "Size",
        };

        /// <summary>
        /// The Indonesian counterpart of the English key table, selected by Translate whenever the
        /// active language is Indonesian. It mirrors the English key set one to one; a key added
        /// only to the English table renders as its raw key text while Indonesian is active. Some
        /// values equal their English ones, such as "Premium", "Metadata" and "Watermark", so those
        /// labels look the same after a language switch even though the PropertyChanged
        /// notification for "Item[]" still refreshes them.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Indonesian = new Dictionary<string, string>
        {
            ["app.subtitle"] = "Ruang kerja PDF offline",
            ["license.free"] = "Paket Gratis",
            ["license.freeDetail"] = "Uji coba dengan branding",
            ["license.premium"] = "Premium",
            ["license.premiumDetail"] = "Premium aktif",
            ["toolbar.theme.dark"] = "Gelap",
            ["toolbar.theme.light"] = "Terang",
            ["toolbar.language.en"] = "EN",
            ["toolbar.language.id"] = "ID",
            ["nav.home.title"] = "Beranda",
            ["nav.home.subtitle"] = "Ringkasan dan akses cepat",
            ["nav.merge.title"] = "Gabung PDF",
            ["nav.merge.subtitle"] = "Gabungkan beberapa PDF",
            ["nav.split.title"] = "Pisah PDF",
            ["nav.split.subtitle"] = "Pecah PDF menjadi file terpisah",
            ["nav.reorder.title"] = "Urutkan Halaman",
            ["nav.reorder.subtitle"] = "Susun halaman dalam urutan baru",
            ["nav.remove.title"] = "Hapus Halaman",
            ["nav.remove.subtitle"] = "Hapus halaman terpilih dengan pola",
            ["nav.rotate.title"] = "Putar Halaman",
            ["nav.rotate.subtitle"] = "Putar semua halaman",
            ["nav.optimize.title"] = "Optimalkan PDF",
            ["nav.optimize.subtitle"] = "Kecilkan ukuran dan rapikan output",
            ["nav.convert.title"] = "Konversi PDF",
            ["nav.convert.subtitle"] = "Ruang awal untuk alur konversi",
            ["nav.images.title"] = "Gambar ke PDF",
            ["nav.images.subtitle"] = "Buat PDF standar dari gambar",
            ["nav.ocr.title"] = "PDF Searchable",
            ["nav.ocr.subtitle"] = "OCR gambar dan PDF hasil scan",
            ["nav.extract.title"] = "Ekstrak Gambar",
            ["nav.extract.subtitle"] = "Ambil gambar tertanam dari PDF",
            ["nav.pageNumber.title"] = "Nomor Halaman",
            ["nav.pageNumber.subtitle"] = "Tambahkan nomor halaman",
            ["nav.watermark.title"] = "Watermark",
            ["nav.watermark.subtitle"] = "Beri stempel teks atau gambar",
            ["nav.security.title"] = "Proteksi PDF",
            ["nav.security.subtitle"] = "Lindungi PDF dengan password dan aturan",
            ["nav.metadata.title"] = "Metadata",
            ["nav.metadata.subtitle"] = "Lihat dan ubah info dokumen",
            ["nav.activation.title"] = "Aktivasi",
            ["nav.activation.subtitle"] = "Aktivasi online satu kali untuk output penuh dan batas lebih tinggi",
            ["nav.settings.title"] = "Pengaturan",
            ["nav.settings.subtitle"] = "Tampilan dan detail lisensi",
            ["category.organize"] = "ORGANISASI",
            ["category.editOptimize"] = "EDIT & OPTIMASI",
            ["category.security"] = "KEAMANAN",
            ["page.home.title"] = "BeldeRia",
            ["page.home.subtitle"] = "Ruang kerja PDF offline",
            ["page.merge.title"] = "Gabung PDF",
            ["page.merge.subtitle"] = "Susun beberapa file dengan antrean dan output yang rapi.",
            ["page.split.title"] = "Pisah PDF",
            ["page.split.subtitle"] = "Buat file terpisah untuk setiap halaman.",
            ["page.reorder.title"] = "Urutkan Halaman",
            ["page.reorder.subtitle"] = "Pratinjau urutan saat ini dan simpan susunan baru.",
            ["page.remove.title"] = "Hapus Halaman",
            ["page.remove.subtitle"] = "Hapus halaman terpilih menggunakan pola halaman.",
            ["page.rotate.title"] = "Putar PDF",
            ["page.rotate.subtitle"] = "Putar semua halaman ke satu sudut.",
            ["page.optimize.title"] = "Optimalkan PDF",
            ["page.optimize.subtitle"] = "Kurangi ukuran output tanpa kehilangan kontrol alur kerja.",
            ["page.convert.title"] = "Konversi",
            ["page.convert.subtitle"] = "Ruang konversi dasar untuk transformasi dokumen berikutnya.",
            ["page.images.title"] = "Gambar ke PDF",
            ["page.images.subtitle"] = "Gabungkan gambar menjadi dokumen PDF standar.",
            ["page.ocr.title"] = "PDF Searchable",
            ["page.ocr.subtitle"] = "Buat PDF searchable dari gambar atau PDF hasil scan.",
            ["page.extract.title"] = "Ekstrak Gambar",
            ["page.extract.subtitle"] = "Ambil aset gambar tertanam dari PDF.",
            ["page.pageNumber.title"] = "Nomor Halaman",
            ["page.pageNumber.subtitle"] = "Tambahkan penomoran konsisten untuk cetak atau review.",
            ["page.watermark.title"] = "Watermark",
            ["page.watermark.subtitle"] = "Terapkan stempel teks atau gambar dengan aturan posisi dan visibilitas.",
            ["page.security.title"] = "Keamanan",
            ["page.security.subtitle"] = "Lindungi dokumen dengan password dan pengaturan izin.",
            ["page.metadata.title"] = "Metadata",
            ["page.metadata.subtitle"] = "Lihat dan ubah properti dokumen.",
            ["page.activation.title"] = "Aktivasi",
            ["page.activation.subtitle"] = "Selesaikan aktivasi online satu kali untuk menghapus branding dan membuka batas lebih tinggi di perangkat ini.",
            ["page.settings.title"] = "Pengaturan",
            ["page.settings.subtitle"] = "Tema, lisensi, dan informasi aplikasi.",
            ["settings.title"] = "Pengaturan",
            ["settings.subtitle"] = "Atur tampilan, bahasa, aplikasi, dan informasi lisensi.",
            ["settings.appearance"] = "Tampilan",
            ["settings.appearance.description"] = "Ubah tema aplikasi dari toolbar kanan atas.",
            ["settings.currentTheme"] = "Tema aktif",
            ["settings.language"] = "Bahasa",
            ["settings.language.description"] = "Ubah bahasa antarmuka dari toolbar kanan atas.",
            ["settings.currentLanguage"] = "Bahasa aktif",
            ["settings.about"] = "Tentang BeldeRia",
            ["settings.licenseDetails"] = "Detail Lisensi",
            ["settings.manageLicense"] = "Kelola Lisensi",
            ["settings.license.removed"] = "Lisensi dihapus dari perangkat ini.",
            ["settings.license.deactivated"] = "Lisensi berhasil dinonaktifkan.",
            ["settings.license.removedTitle"] = "Lisensi Dihapus",
            ["settings.license.freeSummary"] = "Uji coba gratis aktif. Output dapat menyertakan branding BeldeRia dan batas fitur.",
            ["settings.license.premiumSummary"] = "Premium aktif. Branding dihapus dan batas dokumen penuh terbuka.",
            ["merge.heroTitle"] = "Gabung PDF",
            ["merge.heroSubtitle"] = "Gabungkan beberapa file PDF menjadi satu dokumen, dengan kontrol penuh atas antrean dan pratinjau.",
            ["merge.section.queue.header"] = "1. Susun Antrean Gabung",
            ["merge.section.queue.description"] = "Tambahkan PDF yang diinginkan, lalu atur urutan akhirnya.",
            ["common.files"] = "File",
            ["common.pages"] = "Halaman",
            ["common.size"] = "Ukuran",
        };
    }
}
