# Stand-in for next.comb() of the R package that library(BOIN) loads (not served here), written from the call
# BOINtrialConductor makes: the next dose of a drug-combination trial, printed as one line.
# npts/ntox: patients/DLTs, drug A levels by drug B levels; dose.curr: c(a, b), 1-based.
next.comb <- function(target, npts, ntox, dose.curr, n.earlystop = 100, p.saf = 0.6 * target,
                      p.tox = 1.4 * target, cutoff.eli = 0.95, extrasafe = FALSE, offset = 0.05)
{
    J <- nrow(npts); K <- ncol(npts)
    a <- dose.curr[1]; b <- dose.curr[2]
    lambda_e <- log((1 - p.saf) / (1 - target)) / log(target * (1 - p.saf) / (p.saf * (1 - target)))
    lambda_d <- log((1 - target) / (1 - p.tox)) / log(p.tox * (1 - target) / (target * (1 - p.tox)))

    # A dose with n >= 3 and Pr(p > target) > cutoff.eli is eliminated, with every dose at least
    # as high in both drugs; with extrasafe the lowest dose is too toxic above cutoff.eli - offset.
    elim <- matrix(FALSE, J, K)
    for (i in 1:J) for (j in 1:K)
        if (npts[i, j] >= 3 && 1 - pbeta(target, ntox[i, j] + 1, npts[i, j] - ntox[i, j] + 1) > cutoff.eli)
            elim[i:J, j:K] <- TRUE
    if (extrasafe && npts[1, 1] >= 3 &&
        1 - pbeta(target, ntox[1, 1] + 1, npts[1, 1] - ntox[1, 1] + 1) > cutoff.eli - offset)
        elim[1, 1] <- TRUE
    if (elim[1, 1])
        return(invisible(cat("Terminate the trial because the lowest dose is overly toxic\n")))
    if (npts[a, b] >= n.earlystop)
        return(invisible(cat(sprintf("Terminate the trial because the number of patients at the current dose reached %d\n",
                                     n.earlystop))))

    # Escalate, de-escalate or stay by the observed rate; among the admissible neighbours take the
    # one most likely to lie in (lambda_e, lambda_d), ties to the drug A move.
    rate <- ntox[a, b] / npts[a, b]
    cand <- if (rate <= lambda_e) rbind(c(a + 1, b), c(a, b + 1)) else
            if (rate >= lambda_d) rbind(c(a - 1, b), c(a, b - 1))
    dose.next <- c(a, b); best <- -1
    for (r in seq_len(NROW(cand))) {
        d <- cand[r, ]
        if (min(d) < 1 || d[1] > J || d[2] > K || elim[d[1], d[2]]) next
        y <- ntox[d[1], d[2]] + 0.05; n <- npts[d[1], d[2]] + 0.1
        pr <- pbeta(lambda_d, y, n - y) - pbeta(lambda_e, y, n - y)
        if (pr > best) { best <- pr; dose.next <- d }
    }
    cat(sprintf("The next dose combination is (%d,%d)\n", dose.next[1], dose.next[2]))
}
