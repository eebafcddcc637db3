/*
 * Turns wallet actions for domains and subdomains into contract calls sent through the Web3Modal
 * bridge, and returns every outcome as a Web3Result instead of letting exceptions escape. Each
 * public method builds one Nethereum function message from its arguments and passes it, with a
 * target address taken from IEthChainConfig, to GenericTransaction. GenericTransaction refuses to
 * send when the wallet's selected chain differs from the configured chain. It turns a wallet-side
 * error into an exception, which the calling method's catch converts back into a failed result.
 * Wallet state is read fresh on every send, so account or network changes after construction are
 * picked up without rebuilding the handler.
 */
using System.Numerics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Enums;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Contract;
using ZenmeLin.Web3Lib;
using ZenmeLin.Web3Lib.Contracts.ContractDefinition;
using ZenmeLin.Web3Lib.Contracts.FunctionMessages;
using ZenmeLin.Web3Lib.Handlers;
using Blazor_Web3Modal;
using Nethereum.Contracts;
using Nethereum.Contracts.Standards.ENS;
using Nethereum.Contracts.Standards.ENS.ETHRegistrarController.ContractDefinition;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Util;
using Nethereum.Web3;
using Fluxor;

namespace ZenmeLin.BlazorWasm.Handlers
{
    public class TransactionHandler : ITransactionHandler
    {
        /// <summary>
        /// Fluxor state whose Value is read at send time rather than cached, so SelectedChain and
        /// SelectedAccount always reflect the wallet as it is when the call is made.
        /// </summary>
        private readonly IState<WalletState> _walletState;
        private readonly IEthChainConfig _ethChainConfig;
        private readonly IAuthenticatedApiClient _authenticatedApiClient;
        private readonly IWeb3ModalInterop _web3ModalInterop;
        /// <summary>
        /// Created once in the constructor and used only for ENS hashing: name hashes in
        /// SetSubdomainImageUri and label hashes in SetController.
        /// </summary>
        private readonly EnsUtil _ensUtil;

        public TransactionHandler(IState<WalletState> walletState, IEthChainConfig ethChainConfig, IAuthenticatedApiClient authenticatedApiClient, IWeb3ModalInterop web3ModalInterop)
        {
            _walletState = walletState;
            _ethChainConfig = ethChainConfig;
            _authenticatedApiClient = authenticatedApiClient;
            _web3ModalInterop = web3ModalInterop;
            _ensUtil = new EnsUtil();
        }

        /// <summary>
        /// Shared send path for every public method. It checks the network, builds the transaction
        /// input from the message, the selected account and the target contract, and hands it to
        /// the Web3Modal interop. It returns success with the interop's result string. A network
        /// mismatch comes back as a failed result without throwing, while a wallet error is thrown
        /// and must be caught by the caller.
        /// </summary>
        private async Task<Web3Result<string>> GenericTransaction<T>(T request, string contractAddress) where T : FunctionMessage, new()
        {
            // Guards against signing on the wrong chain. If the wallet is on a chain other than
            // the configured one, nothing is sent and the caller gets "Connected to the wrong
            // network".
            if (_walletState.Value.SelectedChain != _ethChainConfig.ChainId)
                return new Web3Result<string>(false) { ErrorMessage = "Connected to the wrong network" };

            var transactionInput = TransactionUtils.SendContractTransactionInput(request, _walletState.Value.SelectedAccount, contractAddress);
            var result = await _web3ModalInterop.SendTransaction(transactionInput);

            // Converting the interop error into an exception lets each caller's catch block handle
            // wallet errors and transport failures the same way, through GenericExceptionHandler.
            if (result.IsErrored)
                throw new Exception(result.Error);

            return new Web3Result<string>(true){Result = result.Result};
        }

        /// <summary>
        /// Builds the failed result from the exception message alone. The request and contract
        /// address parameters do not affect the output.
        /// </summary>
        private Web3Result<string> GenericExceptionHandler<T>(T request, string contractAddress, Exception e) where T : FunctionMessage, new()
        {
            return new Web3Result<string>(false){ErrorMessage = e.Message};
        }

        /// <summary>
        /// The subdomain cost is attached as the transaction value (AmountToSend), so the wallet
        /// sends that amount with the RegisterSubdomain call to the main contract.
        /// </summary>
        public async Task<Web3Result<string>> MintSubdomain(BigInteger tokenId, string label, BigInteger cost)
        {
            var request = new RegisterSubdomain
            {
                TokenId = tokenId,
                Label = label,
                AmountToSend = cost,
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }

        public async Task<Web3Result<string>> RenewDomain(string domain, int days, BigInteger cost)
        {

            // Duration is in seconds: days times 86,400. For example, 365 days gives 31,536,000.
            // The product is computed as an int, so it stays within range only for values up to
            // 24,855 days.
            var request = new RenewFunction
            {
                AmountToSend = cost,
                Duration = days * 60 * 60 * 24,
                Name = domain
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ENSEthRegistrar);
            }
            catch(Exception e)
            {
                // Builds the same failed result that GenericExceptionHandler would return, with
                // only the exception message.
                return new Web3Result<string>(false){ErrorMessage = e.Message};
            }
        }

        /// <summary>
        /// Sends SetApprovalForAll to the ENS contract, making the main contract an approved
        /// operator for the selected account's tokens there.
        /// </summary>
        public async Task<Web3Result<string>> SetEnsApproval()
        {
            var request = new SetApprovalForAll
            {
                Operator = _ethChainConfig.ContractAddress,
                Approved = true
            };
            
            try
            {
                return await GenericTransaction(request, _ethChainConfig.ENSAddress);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ENSAddress, e);
            }            
        }   

        /// <summary>
        /// Deposits an ENS domain into the main contract. The deposit cost is fetched first, then
        /// the message type is chosen by the model's registration rules. Both branches send the
        /// deposit cost as the transaction value.
        /// </summary>
        public async Task<Web3Result<string>> WrapDomain(WrapDomainModel wrapDomainModel)
        {
            // If the API call for the deposit cost fails, its error message is returned and no
            // transaction is attempted.
            var getDepositCost = await _authenticatedApiClient.GetDepositCost(wrapDomainModel.TokenId);
            if (!getDepositCost.Success)
                return new Web3Result<string>(false){ErrorMessage = getDepositCost.ErrorMessage};

            // DoNotUseRegistrationRules sends a plain DepositEns. Every other value goes through
            // the default branch, which needs a registration-strategy contract address.
            switch (wrapDomainModel.RegistrationRules)
            {
                case RegistrationRules.DoNotUseRegistrationRules:
                    // MintPrice comes from the model in ether and is converted to wei. For
                    // example, 0.05 becomes 50,000,000,000,000,000.
                    var request = new DepositEns
                    {
                        Label = wrapDomainModel.Label,
                        Royalty = wrapDomainModel.Royalty,
                        MintPrice = Web3.Convert.ToWei(wrapDomainModel.MintPrice, UnitConversion.EthUnit.Ether),
                        DefaultImageUri = wrapDomainModel.DefaultImageUri,
                        AmountToSend = getDepositCost.Result,
                        FromAddress = _walletState.Value.SelectedAccount
                    };
                    try
                    {
                        return await GenericTransaction(request, _ethChainConfig.ContractAddress);
                    }
                    catch(Exception e)
                    {
                        return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
                    }
                default:
                    // Only WhitelistMint maps to a strategy address. Any other rule yields null
                    // and is rejected below, as is WhitelistMint when the configured
                    // WhitelistRegistrationRules address is null.
                    var registrationRulesAddress = wrapDomainModel.RegistrationRules switch
                    {
                        RegistrationRules.WhitelistMint => _ethChainConfig.WhitelistRegistrationRules,
                        _ => null
                    };

                    if (registrationRulesAddress == null)
                    {
                        return new Web3Result<string>(false) { ErrorMessage = $"Unhandled registration rules: {wrapDomainModel.RegistrationRules}" };
                    }
                    
                    // The whitelist branch uses a fixed price of 0.1 ether, which is
                    // 100,000,000,000,000,000 wei after the conversion below.
                    var defaultPrice = wrapDomainModel.RegistrationRules switch
                    {
                        RegistrationRules.WhitelistMint => 0.1,
                        _ => 0
                    };
                    // Unlike DepositEns, this message takes its MintPrice from defaultPrice rather
                    // than from wrapDomainModel.MintPrice, and adds the strategy address as
                    // RegistrationStrategy.
                    var registrationRulesRequest = new DepositEnsWithRegistrationRules
                    {
                        Label = wrapDomainModel.Label,
                        Royalty = wrapDomainModel.Royalty,
                        MintPrice = Web3.Convert.ToWei(defaultPrice, UnitConversion.EthUnit.Ether),
                        DefaultImageUri = wrapDomainModel.DefaultImageUri,
                        AmountToSend = getDepositCost.Result,
                        FromAddress = _walletState.Value.SelectedAccount,
                        RegistrationStrategy = registrationRulesAddress
                    };
                    try
                    {
                        return await GenericTransaction(registrationRulesRequest, _ethChainConfig.ContractAddress);
                    }
                    catch (Exception e)
                    {
                        return GenericExceptionHandler(registrationRulesRequest, _ethChainConfig.ContractAddress, e);
                    }
            }
        }

        /// <summary>
        /// Sends a parameterless WithdrawPrimarySalesFunds call to the main contract. Any value
        /// paid out is decided on-chain.
        /// </summary>
        public async Task<Web3Result<string>> WithdrawPrimarySalesFunds()
        {
            var request = new WithdrawPrimarySalesFunds();

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }
        /// <summary>
        /// Sends LockDomain for the given token to the main contract.
        /// </summary>
        public async Task<Web3Result<string>> LockDomain(BigInteger tokenId)
        {
            var request = new LockDomain
            {
                TokenId = tokenId
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }        

        /// <summary>
        /// Sends SetTldAddr to the main contract, pointing the domain with this id at the given
        /// address.
        /// </summary>
        public async Task<Web3Result<string>> RedirectDomain(BigInteger domainId, string address)
        {
            var request = new SetTldAddr
            {
                DomainId = domainId,
                Address = address
            };
            
            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }   
        /// <summary>
        /// The price is passed through unchanged, with no ether-to-wei conversion, so callers
        /// supply it in the unit the contract expects.
        /// </summary>
        public async Task<Web3Result<string>> SetSubdomainMintPrice(BigInteger tokenId, BigInteger mintPrice)
        {
            var request = new SetMintPrice
            {
                Id = tokenId,
                Price = mintPrice
            };
            
            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }
        /// <summary>
        /// The royalty percent is forwarded as-is in the SetRoyaltyPercent message, and its range
        /// is not checked here.
        /// </summary>
        public async Task<Web3Result<string>> SetSubdomainRoyaltyPercent(BigInteger tokenId, BigInteger royalty)
        {
            var request = new SetRoyaltyPercent()
            {
                TokenId = tokenId,
                Percent = royalty
            };
            
            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }
        /// <summary>
        /// Sets the default image URI stored by the main contract for a token id.
        /// SetSubdomainImageUri further down instead writes an "avatar" text record keyed by name
        /// hash.
        /// </summary>
        public async Task<Web3Result<string>> SetSubdomainDefaultImageUri(BigInteger tokenId, string imageUri)
        {
            var request = new SetSubdomainImageUri()
            {
                TokenId = tokenId,
                Uri = imageUri
            };
            
            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }

        /// <summary>
        /// Sends WithdrawEns for the token to the main contract, the counterpart of the deposit
        /// made in WrapDomain.
        /// </summary>
        public async Task<Web3Result<string>> UnwrapDomain(BigInteger tokenId)
        {
            var request = new WithdrawEns
            {
                TokenId = tokenId
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }

        /// <summary>
        /// Sends SetRedirect for a subdomain id to the main contract. Compare RedirectDomain, which
        /// uses SetTldAddr.
        /// </summary>
        public async Task<Web3Result<string>> RedirectSubdomain(BigInteger subdomainId, string address)
        {
            var request = new SetRedirect
            {
                SubdomainId = subdomainId,
                Address = address
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }
        }
        
        /// <summary>
        /// Sends SetName to the configured ENS reverse registrar rather than the main contract,
        /// setting the name for the sender's reverse record.
        /// </summary>
        public async Task<Web3Result<string>> SetReverseResolver(string name)
        {
            var request = new SetName
            {
                Name = name
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ENSReverseRegistrar);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ENSReverseRegistrar, e);
            }
        }       

        public async Task<Web3Result<string>> SetSubdomainImageUri(string domain, string value)
        {
            // Computes the ENS name hash of the full domain and converts it to the byte array that
            // SetText takes as Node. The text record is written under the key "avatar".
            var node = new HexBigInteger(_ensUtil.GetNameHash(domain)).ToHexByteArray();
            var request = new SetText
            {
                Node = node,
                Key = "avatar",
                Value = value,
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ContractAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ContractAddress, e);
            }          
        }
        

        public async Task<Web3Result<string>> SetController(string domain, string address)
        {
            // Only a trailing ".eth" is removed, case-insensitively, because the label hash covers
            // one label. For example, "Alice.ETH" becomes "Alice", and a name without the suffix
            // is hashed unchanged.
            var name = domain.EndsWith(".eth", StringComparison.OrdinalIgnoreCase) ? domain[..^4] : domain;
            // The hex label hash is read as an unsigned integer so that it can be used as the
            // Reclaim token Id on the ENS contract.
            var labelHash = new HexBigInteger(_ensUtil.GetLabelHash(name)).Value;

            var request = new Reclaim
            {
                Id = labelHash,
                Address = address
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.ENSAddress);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.ENSAddress, e);
            }
        }

        public async Task<Web3Result<string>> AddContractMapping(ConfigureOfferingModel configureOfferingModel)
        {
            // Contract entries with a null or empty Address are dropped before sending. For
            // example, three entries with one blank address send a list of two, and a model with
            // no usable addresses sends an empty list. No value is sent.
            var request = new AddEnsContractMapping
            {
                DomainArray = configureOfferingModel.DomainArray,
                EnsId = configureOfferingModel.EnsId,
                NftContracts = configureOfferingModel.Contracts.Where(x => !string.IsNullOrEmpty(x.Address)).Select(x => x.Address).ToList(),
                NumericOnly = configureOfferingModel.NumericOnly,
                OverwriteUnusedSubdomains = configureOfferingModel.OverwriteUnusedSubdomains,
                AmountToSend = 0
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.GenericMapper);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.GenericMapper, e);
            }
        }    

        /// <summary>
        /// Sends ClaimSubdomain to the generic mapper with zero value. The NFT contract and id
        /// identify the token the claim is made for.
        /// </summary>
        public async Task<Web3Result<string>> ClaimSubdomain(BigInteger ensId, BigInteger nftId, string nftContract, string label)
        {
            var request = new ClaimSubdomain
            {
                AmountToSend = 0,
                EnsId = ensId,
                NftId = nftId,
                NftContract = nftContract,
                Label = label
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.GenericMapper);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.GenericMapper, e);
            }
        }

        public async Task<Web3Result<string>> UpdateMintPriceMaxMintAndMerkleRoot(BigInteger domainId, decimal priceEth, byte[] merkleRoot, int maxMint)
        {
            // Price arrives as a decimal in ether and is converted to wei. For example, 0.25
            // becomes 250,000,000,000,000,000. The Merkle root bytes and max mint are passed
            // through unchanged to the whitelist rules contract.
            var request = new UpdateMintPriceMaxMintAndMerkleRoot
            {
                TokenId = domainId,
                Price = Web3.Convert.ToWei(priceEth, UnitConversion.EthUnit.Ether),
                MerkleRoot = merkleRoot,
                MaxMint = maxMint
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.WhitelistRegistrationRules);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.WhitelistRegistrationRules, e);
            }
        }
        /// <summary>
        /// The price is sent as the transaction value, and the Merkle proofs are forwarded as
        /// given. MintTo names the recipient separately from the selected account that pays.
        /// </summary>
        public async Task<Web3Result<string>> MintWhitelistSubdomain(BigInteger price, BigInteger domainId, string label, List<byte[]> proofs, string mintTo)
        {
            var request = new RegisterSubdomainWhitelist
            {
                AmountToSend = price,
                DomainId = domainId,
                Label = label,
                Proofs = proofs,
                MintTo = mintTo
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.WhitelistRegistrationRules);
            }
            catch (Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.WhitelistRegistrationRules, e);
            }
        }               

        public async Task<Web3Result<string>> SetWhitelistMintPrice(BigInteger tokenId, BigInteger price)
        {
            // Unlike UpdateMintPriceMaxMintAndMerkleRoot, this method takes the price as a
            // BigInteger and does not convert it from ether, so the caller passes the final
            // on-chain amount.
            var request = new UpdateMintPrices
            {
                TokenId = tokenId,
                Price = price
            };

            try
            {
                return await GenericTransaction(request, _ethChainConfig.WhitelistRegistrationRules);
            }
            catch(Exception e)
            {
                return GenericExceptionHandler(request, _ethChainConfig.WhitelistRegistrationRules, e);
            }
        }                
    }
}
