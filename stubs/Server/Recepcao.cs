// Stand-in for the NF-e issuing service's SOAP "recepcao.Execute" (Invoicy arecepcao.aspx): checks the partner key
// and EmpCK, then authorises, queries, cancels and voids NF-e/NFC-e numbers, kept in memory while the process runs.
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TelsaNo.Server
{
    public static class Recepcao
    {
        const string NsNFe = "http://www.portalfiscal.inf.br/nfe";

        class Nota
        {
            public string Cnpj, Chave, Protocolo, Xml, SitDescricao, Digest, DhEmi, NomeEmit, DocDest, NomeDest, VlrTotal;
            public int Modelo, Serie, TpAmb, Sit;
            public long Numero;
            public DateTimeOffset DhAut;
        }

        static long sequencia;

        public static void Mapear(IEndpointRouteBuilder app, Func<string, string> chaveAcessoDoParceiro)
        {
            List<Nota> notas = new List<Nota>();
            app.MapPost("/invoicy/arecepcao.aspx", async (HttpContext contexto) =>
            {
                string corpo = await new StreamReader(contexto.Request.Body).ReadToEndAsync();
                string baseUrl = contexto.Request.Scheme + "://" + contexto.Request.Host;
                XmlDocument envelope = new XmlDocument();
                try
                {
                    envelope.LoadXml(corpo);
                }
                catch (XmlException erro)
                {
                    string falha = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>" + SecurityElement.Escape(erro.Message) + "</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>";
                    return Results.Content(falha, "text/xml; charset=utf-8", Encoding.UTF8, 500);
                }
                string documento = Campo(envelope, "Documento");
                string chaveAcesso = chaveAcessoDoParceiro(Campo(envelope, "EmpPK"));
                string resposta;
                if (chaveAcesso == null || Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(chaveAcesso + documento))) != Campo(envelope, "EmpCK"))
                    resposta = Resposta("173", "Chave de comunicação inválida");
                else
                    lock (notas)
                        resposta = Processar(notas, documento, baseUrl);
                return Results.Content(resposta, "text/xml; charset=utf-8", Encoding.UTF8);
            });
            app.MapGet("/invoicy/xml/{chave}", (string chave) =>
            {
                lock (notas)
                {
                    Nota nota = notas.FirstOrDefault(n => n.Chave == chave);
                    return nota == null ? Results.NotFound() : Results.Content(nota.Xml, "application/xml; charset=utf-8", Encoding.UTF8);
                }
            });
        }

        static string Processar(List<Nota> notas, string documento, string baseUrl)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            try
            {
                doc.LoadXml(documento);
            }
            catch (XmlException erro)
            {
                return Resposta("225", "Falha no Schema XML: " + erro.Message);
            }
            switch (doc.DocumentElement.LocalName)
            {
                case "NFe": return Emitir(notas, doc, documento, baseUrl);
                case "Consulta": return Consultar(notas, doc.DocumentElement, baseUrl);
                case "EnvioEvento": return Cancelar(notas, doc.DocumentElement);
                case "Inutilizacao": return Inutilizar(notas, doc.DocumentElement);
                default: return Resposta("225", "Documento não reconhecido: " + doc.DocumentElement.LocalName);
            }
        }

        static string Emitir(List<Nota> notas, XmlDocument doc, string xml, string baseUrl)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("n", NsNFe);
            XmlElement inf = doc.SelectSingleNode("/n:NFe/n:infNFe", ns) as XmlElement;
            string T(string caminho) => inf?.SelectSingleNode(caminho, ns)?.InnerText ?? "";
            string id = inf?.GetAttribute("Id") ?? "";
            string chave = id.StartsWith("NFe") ? id.Substring(3) : id;
            string cnpj = T("n:emit/n:CNPJ"), dhEmi = T("n:ide/n:dhEmi"), tpEmis = T("n:ide/n:tpEmis");
            Nota nota = new Nota
            {
                Cnpj = cnpj, Chave = chave, Xml = xml, DhEmi = dhEmi, Modelo = Int(T("n:ide/n:mod")), Serie = Int(T("n:ide/n:serie")),
                Numero = Lng(T("n:ide/n:nNF")), TpAmb = Int(T("n:ide/n:tpAmb")), NomeEmit = T("n:emit/n:xNome"),
                DocDest = T("n:dest/n:CNPJ") + T("n:dest/n:CPF"), NomeDest = T("n:dest/n:xNome"), VlrTotal = T("n:total/n:ICMSTot/n:vNF")
            };
            XmlElement assinatura = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0] as XmlElement;
            nota.Digest = assinatura?.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl)[0]?.InnerText;

            string codigo = "100", descricao = "Autorizado o uso da NF-e";
            // SEFAZ checks the whole NF-e against its XML schema. This stub answers 225 only when
            // infNFe is absent, the key is not 44 digits, the model or number is below 1 (a value
            // that does not parse gives -1), or dhEmi is shorter than 7 characters. It accepts any
            // other layout as it stands.
            if (inf == null || !Regex.IsMatch(chave, "^[0-9]{44}$") || nota.Modelo < 1 || nota.Numero < 1 || dhEmi.Length < 7)
                (codigo, descricao) = ("225", "Rejeição: Falha no Schema XML da NFe");
            else if (Mod11(chave.Substring(0, 43)).ToString() != chave.Substring(43))
                (codigo, descricao) = ("253", "Rejeição: Digito Verificador da chave de acesso composta inválida");
            else if (!Regex.IsMatch(cnpj, "^[0-9]{14}$") || Mod11(cnpj.Substring(0, 12)) != cnpj[12] - '0' || Mod11(cnpj.Substring(0, 13)) != cnpj[13] - '0')
                (codigo, descricao) = ("207", "Rejeição: CNPJ do emitente inválido");
            else if (chave.Substring(6, 14) != cnpj)
                (codigo, descricao) = ("502", "Rejeição: Erro na Chave de Acesso - CNPJ do emitente difere do CNPJ da chave");
            else if (chave != T("n:ide/n:cUF").PadLeft(2, '0') + dhEmi.Substring(2, 2) + dhEmi.Substring(5, 2) + cnpj + nota.Modelo.ToString("D2") + nota.Serie.ToString("D3")
                              + nota.Numero.ToString("D9") + tpEmis + Lng(T("n:ide/n:cNF")).ToString("D8") + T("n:ide/n:cDV"))
                (codigo, descricao) = ("502", "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes");
            else if (tpEmis != "1" && (T("n:ide/n:dhCont") == "" || T("n:ide/n:xJust") == ""))
                (codigo, descricao) = ("557", "Rejeição: A Justificativa de entrada em contingência deve ser informada");
            else if (tpEmis == "9" && assinatura == null)
                (codigo, descricao) = ("298", "Rejeição: Assinatura difere do padrão do Sistema");
            else if (assinatura != null && !AssinaturaValida(doc, assinatura, id))
                (codigo, descricao) = ("297", "Rejeição: Assinatura difere do calculado");
            else
            {
                Nota usada = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.Modelo == nota.Modelo && n.Serie == nota.Serie && n.Numero == nota.Numero && n.TpAmb == nota.TpAmb);
                if (usada?.Sit == 102)
                    (codigo, descricao) = ("206", "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ");
                else if (usada != null && usada.Chave == chave)
                    (codigo, descricao) = ("204", "Rejeição: Duplicidade de NF-e [nProt:" + usada.Protocolo + "]");
                else if (usada != null)
                    (codigo, descricao) = ("539", "Rejeição: Duplicidade de NF-e com diferença na Chave de Acesso [chNFe:" + usada.Chave + "]");
            }

            string campos = Tag("DocModelo", nota.Modelo) + Tag("DocNumero", nota.Numero) + Tag("DocSerie", nota.Serie) + Tag("DocChaAcesso", chave);
            if (codigo == "100")
            {
                nota.Sit = 100;
                nota.SitDescricao = descricao;
                nota.Protocolo = NovoProtocolo();
                nota.DhAut = DateTimeOffset.Now;
                notas.Add(nota);
                campos += Tag("DocProtocolo", nota.Protocolo) + Tag("DocDhAut", Data(nota.DhAut)) + Tag("DocDigestValue", nota.Digest)
                        + Tag("DocXMLBase64", Base64(xml)) + Tag("DocXMLDownload", baseUrl + "/invoicy/xml/" + chave) + Tag("DocPDFDownload", baseUrl + "/invoicy/pdf/" + chave);
            }
            return Resposta("100", "Processado", Item(campos + Situacao(codigo, descricao)));
        }

        static string Consultar(List<Nota> notas, XmlElement consulta, string baseUrl)
        {
            string C(string nome) => consulta[nome]?.InnerText ?? "";
            long inicial = Lng(C("NumeroInicial"));
            long final = C("NumeroFinal") == "" ? inicial : Lng(C("NumeroFinal"));
            IEnumerable<Nota> daSerie = notas.Where(n => n.Cnpj == C("CnpjEmissor") && n.Modelo == Modelo(C("ModeloDocumento")) && n.Serie == Int(C("Serie")) && n.TpAmb == Int(C("tpAmb")))
                                             .OrderByDescending(n => n.Numero);
            List<Nota> achadas = C("NumeroInicial") == "" && C("NumeroFinal") == ""
                ? daSerie.Take(1).ToList()
                : daSerie.Where(n => n.Numero >= inicial && n.Numero <= final).ToList();

            string[] itens = achadas.Select((n, i) => Item(
                Tag("DocModelo", n.Modelo) + Tag("DocNumero", n.Numero) + Tag("DocSerie", n.Serie) + Tag("DocChaAcesso", n.Chave) + Tag("DocProtocolo", n.Protocolo)
                + Tag("DocSitCodigo", n.Sit) + Tag("DocSitDescricao", n.SitDescricao) + Tag("DocXML", i == 0 && n.Xml != null ? Base64(n.Xml) : "")
                + Tag("DocXMLLink", n.Chave == null ? "" : baseUrl + "/invoicy/xml/" + n.Chave) + Tag("DocPDFLink", n.Chave == null ? "" : baseUrl + "/invoicy/pdf/" + n.Chave)
                + Tag("dhRecbto", Data(n.DhAut))
                + "<Resumo>" + Tag("DocDataEmissao", n.DhEmi) + Tag("DocDigestValue", n.Digest) + Tag("DocNomeEmitente", n.NomeEmit) + Tag("DocCNPJEmitente", n.Cnpj)
                + Tag("DocCNPJDestinatario", n.DocDest) + Tag("DocNomeDestinatario", n.NomeDest) + Tag("DocVlrTotal", n.VlrTotal) + "</Resumo>")).ToArray();
            return Resposta("100", achadas.Count > 0 ? "Consulta realizada" : "Nenhum documento localizado", itens);
        }

        static string Cancelar(List<Nota> notas, XmlElement envio)
        {
            XmlElement evento = envio["Evento"];
            string E(string nome) => evento?[nome]?.InnerText ?? "";
            string tipo = evento?["EveInf"]?["EveTp"]?.InnerText ?? "";
            int modelo = Modelo(envio["ModeloDocumento"]?.InnerText);
            Nota nota = notas.FirstOrDefault(n => n.Chave != null && n.Cnpj == E("NtfCnpjEmissor") && n.Modelo == modelo && n.Serie == Int(E("NtfSerie"))
                                                  && n.Numero == Lng(E("NtfNumero")) && n.TpAmb == Int(E("tpAmb")));
            string campos = Tag("DocModelo", modelo) + Tag("DocNumero", E("NtfNumero")) + Tag("DocSerie", E("NtfSerie")) + Tag("DocChaAcesso", nota?.Chave) + Tag("DocEveTp", tipo);
            if (tipo != "110111")
                return Resposta("100", "Processado", Item(campos + Situacao("491", "Rejeição: O tpEvento informado inválido")));
            if (nota == null)
                return Resposta("100", "Processado", Item(campos + Situacao("217", "Rejeição: NF-e não consta na base de dados da SEFAZ")));
            if (nota.Sit == 101)
                return Resposta("100", "Processado", Item(campos + Situacao("218", "Rejeição: NF-e já está cancelada na base de dados da SEFAZ")));

            // Once the event type is 110111 and an authorised number matches, the stub marks the
            // note cancelled at any time after authorisation. It reads neither the justification
            // nor the authorisation protocol from the event. SEFAZ rejects a cancellation made
            // after the legal deadline, which this stub never does.
            nota.Sit = 101;
            nota.SitDescricao = "Cancelamento de NF-e homologado";
            string sequencia = evento["EveInf"]["EvenSeq"]?.InnerText ?? "1";
            campos += Tag("DocProtocolo", NovoProtocolo()) + Tag("DocEvenSeq", sequencia) + Tag("DocEveId", "ID" + tipo + nota.Chave + sequencia.PadLeft(2, '0'))
                    + Tag("DocDhAut", Data(DateTimeOffset.Now));
            return Resposta("100", "Processado", Item(campos + Situacao("101", nota.SitDescricao)));
        }

        static string Inutilizar(List<Nota> notas, XmlElement inutilizacao)
        {
            string C(string nome) => inutilizacao[nome]?.InnerText ?? "";
            int modelo = Modelo(C("ModeloDocumento")), serie = Int(C("Serie")), tpAmb = Int(C("tpAmb"));
            long inicial = Lng(C("NumeroInicial")), final = Lng(C("NumeroFinal"));
            string campos = Tag("DocModelo", modelo) + Tag("DocNumero", inicial) + Tag("DocSerie", serie);
            List<Nota> naFaixa = notas.Where(n => n.Cnpj == C("CnpjEmissor") && n.Modelo == modelo && n.Serie == serie && n.TpAmb == tpAmb && n.Numero >= inicial && n.Numero <= final).ToList();
            if (inicial < 1 || final < inicial)
                return Resposta("100", "Processado", Item(campos + Situacao("215", "Rejeição: Falha no schema XML - faixa de numeração inválida")));
            if (naFaixa.Any(n => n.Sit == 102))
                return Resposta("100", "Processado", Item(campos + Situacao("256", "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ")));
            if (naFaixa.Count > 0)
                return Resposta("100", "Processado", Item(campos + Situacao("241", "Rejeição: Um número da faixa já foi utilizado")));

            // SEFAZ requires a justification for voiding numbers, and this stub reads none. It
            // also stores one Nota per number in the range, so a range such as 1 to 1000000 adds a
            // million entries to the in-memory list.
            string protocolo = NovoProtocolo();
            DateTimeOffset agora = DateTimeOffset.Now;
            for (long numero = inicial; numero <= final; numero++)
                notas.Add(new Nota { Cnpj = C("CnpjEmissor"), Modelo = modelo, Serie = serie, TpAmb = tpAmb, Numero = numero, Sit = 102, SitDescricao = "Inutilização de número homologado", Protocolo = protocolo, DhAut = agora });
            return Resposta("100", "Processado", Item(campos + Tag("DocProtocolo", protocolo) + Tag("DocDhAut", Data(agora)) + Situacao("102", "Inutilização de número homologado")));
        }

        static bool AssinaturaValida(XmlDocument doc, XmlElement assinatura, string id)
        {
            try
            {
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml(assinatura);
                X509Certificate2 certificado = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                // Passing true to CheckSignature checks only the signature against the key of the
                // embedded certificate. SEFAZ also rejects a certificate that is expired, that is
                // outside its accepted chain, or whose CNPJ base differs from the emitter's. This
                // stub checks none of these, so any self-made RSA-SHA1 certificate that signs the
                // single #Id reference is accepted.
                return certificado != null && signedXml.SignatureMethod == SignedXml.XmlDsigRSASHA1Url && signedXml.SignedInfo.References.Count == 1 && ((Reference)signedXml.SignedInfo.References[0]).Uri == "#" + id
                       && signedXml.CheckSignature(certificado, true);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        static string Resposta(string codigo, string descricao, params string[] documentos)
        {
            return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><recepcao.ExecuteResponse xmlns=\"InvoiCy\"><Invoicyretorno>"
                   + "<Mensagem><MensagemItem>" + Tag("Codigo", codigo) + Tag("Descricao", descricao) + "<Documentos>" + string.Concat(documentos) + "</Documentos></MensagemItem></Mensagem>"
                   + "</Invoicyretorno></recepcao.ExecuteResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        static string Item(string campos) => "<DocumentosItem><Documento><![CDATA[<Documento>" + campos + "</Documento>]]></Documento></DocumentosItem>";

        static string Situacao(string codigo, string descricao) => "<Situacao>" + Tag("SitCodigo", codigo) + Tag("SitDescricao", descricao) + "</Situacao>";

        static string Tag(string nome, object valor) => "<" + nome + ">" + SecurityElement.Escape(Convert.ToString(valor, CultureInfo.InvariantCulture) ?? "") + "</" + nome + ">";

        static string Campo(XmlDocument envelope, string nome) => envelope.GetElementsByTagName(nome, "InvoiCy")[0]?.InnerText ?? "";

        static string NovoProtocolo() => "1" + DateTime.Now.ToString("yy") + Interlocked.Increment(ref sequencia).ToString("D12");

        static string Data(DateTimeOffset data) => data == default ? "" : data.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        static string Base64(string texto) => Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));

        static int Modelo(string texto) => texto == "NFe" ? 55 : texto == "NFCe" ? 65 : 0;

        static int Int(string texto) => int.TryParse(texto, out int valor) ? valor : -1;

        static long Lng(string texto) => long.TryParse(texto, out long valor) ? valor : -1;

        static int Mod11(string digitos)
        {
            int soma = 0;
            for (int i = 0; i < digitos.Length; i++)
                soma += (digitos[i] - '0') * ((digitos.Length - 1 - i) % 8 + 2);
            return soma % 11 < 2 ? 0 : 11 - soma % 11;
        }
    }
}
